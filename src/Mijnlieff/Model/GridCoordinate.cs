/*
 * A board cell value addressed by column and row, with equality, hashing, a king-move distance, a
 * two-int serialization and ordering of highlight lists around a tile. Invalid (-1,-1) marks no
 * cell. SortHighlightList reorders a caller's list in place: for Puller and Pusher by distance
 * then angle, for other tile types by angle then distance.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Mijnlieff.Model {
public struct GridCoordinate : System.IEquatable<GridCoordinate> {
    public int column ;
    public int row ;

    public GridCoordinate(int a_column, int a_row) {
        column = a_column ;
        row = a_row ;
    }

    /// <summary>
    /// IsValid rejects any negative component, not only this -1,-1 value.
    /// </summary>
    public static GridCoordinate Invalid = new GridCoordinate( -1, -1 ) ;

    public bool IsValid() {
        return ! ( column < 0 || row < 0 ) ;
    }

    public bool Equals(GridCoordinate other)
    {
        return column == other.column && row == other.row ;
    }

    public override bool Equals(System.Object other)
    {
        if (other is GridCoordinate)
        {
            GridCoordinate that = (GridCoordinate) other ;
            return Equals(that);
        }
        return false ;
    }

    public override int GetHashCode() {
        // Unique only while column stays in 0..7: (3,2) and (11,1) both give 19, and Equals still
        // separates them.
        return column + 8 * row ;
    }

    /// <summary>
    /// Larger of the two axis gaps, so diagonal neighbours are 1 away and (0,0) to (2,3) is 3.
    /// </summary>
    public int Distance( GridCoordinate a_other ) {
        int deltaX = a_other.column > column ? a_other.column - column : column - a_other.column ;
        int deltaY = a_other.row > row ? a_other.row - row : row - a_other.row ;
        return deltaX > deltaY ? deltaX : deltaY ;
    }

    public override string ToString() {
        return column + "," + row ; 
    }

    /// <summary>
    /// Column first, then row.
    /// </summary>
    public List<int> Serialize() {
        List<int> list = new List<int>() ;
        list.Add(column) ;
        list.Add(row) ;
        return list ;
    }

    /// <summary>
    /// Atan2 angles run from just above -π to π with row as the y axis, so around the tile
    /// (col-1,row-1) at -3π/4 comes before (col+1,row) at 0, and (col-1,row) at π comes last.
    /// </summary>
    public static void SortHighlightList(GridCoordinate a_tileCoord, TileType a_type, List<GridCoordinate> a_list) {
        if ( a_type == TileType.Puller || a_type == TileType.Pusher) {

            a_list.Sort( (a, b) => {
                // sort closest to farthest
                int distA = a_tileCoord.Distance(a) ;
                int distB = a_tileCoord.Distance(b) ;
                if ( distA != distB ) {
                    // Equal distances fall through to the angle order below.
                    return distA < distB ? -1 : 1 ;
                } else {
                    // sort counter-clockwise
                    float deltaAngleA = Mathf.Atan2( a.row - a_tileCoord.row, a.column - a_tileCoord.column ) ;
                    float deltaAngleB = Mathf.Atan2( b.row - a_tileCoord.row, b.column - a_tileCoord.column ) ;
                    return deltaAngleA.CompareTo(deltaAngleB) ;
                }
            } ) ;

        } else {
            a_list.Sort( (a, b) => {
                // sort counter-clockwise
                float deltaAngleA = Mathf.Atan2( a.row - a_tileCoord.row, a.column - a_tileCoord.column ) ;
                float deltaAngleB = Mathf.Atan2( b.row - a_tileCoord.row, b.column - a_tileCoord.column ) ;

                // Only exactly equal angles fall through to distance.
                if ( deltaAngleA != deltaAngleB ) {
                    return deltaAngleA < deltaAngleB ? -1 : 1 ;
                } else {
                    // sort closest to farthest
                    int distA = a_tileCoord.Distance(a) ;
                    int distB = a_tileCoord.Distance(b) ;
                    return distA.CompareTo(distB) ;
                }
            } ) ;
        }
    }

    /// <summary>
    /// Both operators compare the same fields as Equals.
    /// </summary>
    public static bool operator !=( GridCoordinate a, GridCoordinate b ) {
        return a.column != b.column || a.row != b.row ;
    }

    public static bool operator ==( GridCoordinate a, GridCoordinate b ) {
        return a.column == b.column && a.row == b.row ;
    }
}

} // namespace Mijnlieff.Model
