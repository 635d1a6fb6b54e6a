/*
 * Shows a player's profile picture on a UITexture through a masking shader. Load chooses either a
 * bundled image under Resources "Vikings/", cached in a static map shared by every instance, or a
 * social picture. When the social picture is not ready yet, Load shows the "player" image and
 * records the awaited name, and OnSocialTextureAvailable swaps the picture in later. SetImageIndex
 * crops a horizontal strip of frames down to one frame.
 */
using UnityEngine;
using System.Collections.Generic;
using SELROZA;
using Mijnlieff.Model;


public class ProfileTextureBehaviour : MonoBehaviour {
    public Texture2D defaultTexture;
    public Texture2D mask;

    private UITexture textureComponent;

    private string pendingTextureName;

    public Shader shader;

    /// <summary>
    /// Keyed by icon name; a name is loaded from Resources once and reused by later Load calls.
    /// </summary>
    private static Dictionary<string, Texture2D> vikingTextureMap = new Dictionary<string, Texture2D>();

    void Awake() {
        this.textureComponent = this.GetComponent<UITexture>();

        this.shader = Shader.Find("Masked Premultiplied Texture");
    }

    void Start() {
        // Relies on Awake having already found the shader.
        this.textureComponent.material = new Material(this.shader);
        this.textureComponent.material.SetTexture("_Mask", this.mask);
    }

    public float alpha {
        get { return textureComponent.alpha; }
        set { textureComponent.alpha = value; }
    }

    /// <summary>
    /// An anonymous "player1" maps to "player". Fixed icon names and AI use their own icon.
    /// Everyone else gets a social picture.
    /// </summary>
    public void Load(Identity a_identity, Behaviour a_behaviour) {
        string lIconName = null;
        if(a_identity.type == PlayerType.Anonymous && a_identity.iconName == "player1") {
            lIconName = "player";
        } else if(a_identity.iconName == "player2" || a_identity.iconName == "localgame" || a_identity.type == PlayerType.AI || a_identity.iconName == "unknown") {
            lIconName = a_identity.iconName;
        } else {
            string lPseudo = !string.IsNullOrEmpty(a_identity.pseudo) ? a_identity.pseudo : "player";
            Texture2D facebookTexture = FacebookPictureMap.GetTexture(a_identity);
            if(facebookTexture == null) {
                Debug.Log("ProfileTextureBehaviour missing image for '" + a_identity + "'(" + lPseudo + "): waiting");
                lIconName = "player";
                // This is the pseudo, or "player" when the pseudo is empty.
                this.pendingTextureName = lPseudo;
            } else {
                this.textureComponent.mainTexture = facebookTexture;
            }
        }

        if(lIconName != null) {
            if(ProfileTextureBehaviour.vikingTextureMap.ContainsKey(lIconName)) {
                this.textureComponent.mainTexture = ProfileTextureBehaviour.vikingTextureMap[lIconName];
            } else {
                Texture2D lVikingTexture = Resources.Load("Vikings/" + lIconName, typeof(Texture2D)) as Texture2D;
                this.textureComponent.mainTexture = lVikingTexture;
                ProfileTextureBehaviour.vikingTextureMap[lIconName] = lVikingTexture;
            }
        }
    }

    void OnSocialTextureAvailable(string a_textureName) {
        GameController gameController = GameObject.Find("GameController").GetComponent<GameController>();
        if(this.pendingTextureName != null) {
            // && binds tighter than ||, so this matches the exact pending name, or a "player"
            // placeholder against the local player's pseudo.
            if(a_textureName == this.pendingTextureName || this.pendingTextureName == "player" && a_textureName == gameController.localPlayer.pseudo) {
                Debug.Log("ProfileTextureBehaviour now received image for pseudo '" + a_textureName);
                this.textureComponent.mainTexture = FacebookPictureMap.GetTexture(a_textureName);
            }
        }
    }

    public void SetImageIndex(int index) {
        // If we are in a single state sprite, we don't want to modify the vector
        int lNbImages=0;
        int w = this.textureComponent.mainTexture.width;
        int h = this.textureComponent.mainTexture.height;
        // A square or tall texture is a single frame, so the whole texture is shown.
        if( w <= h) {
            lNbImages = 0;
            this.textureComponent.uvRect = new Rect(0,0,1,1);
            return;
        } else {
            // w/h is already integer division, so 256x64 gives 4 frames and 250x64 gives 3. An
            // out-of-range index falls back to frame 0.
            lNbImages = (int)Mathf.Floor((float)(w/h));
            if(index >= lNbImages) {
                index = 0;
            }
        }

        // Each frame is h pixels wide. For 256x64, index 2 gives x=0.5 and width 0.25.
        float spriteUVWidth = (float)h / (float)w;
        this.textureComponent.uvRect = new Rect(index * spriteUVWidth,0,spriteUVWidth,1);
        
    }

}
