/*
 * Persists one GameController's state in Unity PlayerPrefs as MiniJSON text. This covers game
 * summaries, per-slot game models and tutorial helpers, the local player identity, learning,
 * statistics and achievement data, and a list of invited friend IDs. Save methods only stage
 * values with PlayerPrefs setters and raise static dirty flags. The IfNeeded methods later flush
 * to disk or call the cloud client, then clear those flags. Load methods read a key, deserialize
 * it and install the result on the controller only on success, reporting exceptions to the log and
 * Flurry. Per-slot keys append the game index to a prefix, so summaries, models and helpers line
 * up by that index.
 */
using UnityEngine;
using SELROZA;
using System;
using System.Collections.Generic;
using Mijnlieff.Model;

public class DataStorage
{
    /// <summary>
    /// Raised by every Save method here and by SaveSummariesIfNeeded; only SavePrefsIfNeeded clears
    /// it.
    /// </summary>
    public static bool needToSavePrefs = false;
    /// <summary>
    /// Consumed by SaveSummariesIfNeeded; nothing in this class sets it to true, so callers must
    /// raise it.
    /// </summary>
    public static bool needToSaveSummaries = false;
    /// <summary>
    /// Raised by SaveAchievements, SaveStatisticsModel and SaveInvitedFacebookFriendsList; consumed
    /// by WriteCloudPlayerDataIfNeeded.
    /// </summary>
    public static bool needToWriteCloudPlayerData = false;

	/// <summary>
	/// Private constructor: the class exposes only static members and is never instantiated.
	/// </summary>
	private DataStorage() {}

    /// <summary>
    /// Shared target for almost every method, dereferenced without null checks, so it must be
    /// assigned before any save or load runs.
    /// </summary>
    static public GameController gameController = null;

    // Call this to save changes to disk
    public static void SavePrefsIfNeeded()
    {
        if (needToSavePrefs)
        {
            // Writes every value staged by the SetString and SetInt calls in this class to disk in
            // one go.
            PlayerPrefs.Save();
            needToSavePrefs = false;
        }
    }

    // Call this to save changes to disk
    public static void SaveSummariesIfNeeded()
    {
        if (needToSaveSummaries)
        {
            SaveSummaries();
            needToSaveSummaries = false;
            needToSavePrefs = true; // this is to force Prefs to save (to save the CurrentGameIndex)
        }
    }

    // Call this to write changes to the cloud
    public static void WriteCloudPlayerDataIfNeeded()
    {
        if (needToWriteCloudPlayerData)
        {
            // The flag is cleared only after this call returns, so if it throws, the flag stays
            // set and the next call tries again.
            gameController.cloudClient.WriteCloudPlayerData();
            needToWriteCloudPlayerData = false;
        }
    }

    // Code for saving gameSummaries
    public static void SaveSummaries()
    {
        // Null summaries become null entries rather than being skipped, so position i in the saved
        // array still matches the gameModel_i and tutorialHelper_i keys.
        List<object> saveList = new List<object>();

        foreach (GameSummary gameSummary in gameController.gameSummaryList)
        {
            object gameSummaryObject = (gameSummary == null) ? null : gameSummary.Serialize();
            saveList.Add(gameSummaryObject);
        }
        string text = MiniJSON.Json.Serialize(saveList);
        PlayerPrefs.SetString("gameSummaryList", text);
        // Stored next to the list so LoadSummaries can restore which slot was current.
        PlayerPrefs.SetInt("currentGameIndex", gameController.currentGameIndex);
        needToSavePrefs = true;
        // Make sure the display is updated
        gameController.gamesWindowBehaviour.CheckForUpdates();
    }

    public static bool LoadSummaries()
    {
        string text = PlayerPrefs.GetString("gameSummaryList");
        // Reset first so that every failure path below leaves the controller with no current game.
        gameController.currentGameIndex = -1;
        if (!string.IsNullOrEmpty(text))
        {
            try
            {
                List<GameSummary> newGameSummaries = new List<GameSummary>();

                // A top-level value that is not an array makes this cast throw. A null result
                // makes the loop throw. The catch below handles both.
                List<object> loadList = (List<object>)MiniJSON.Json.Deserialize(text);

                foreach (object gameSummaryObject in loadList)
                {
                    if (gameSummaryObject != null)
                    {
                        GameSummary newGameSummary = new GameSummary();
                        if (!newGameSummary.Deserialize(gameSummaryObject))
                        {
                            // One unreadable entry aborts the whole load. The existing list is
                            // left untouched and the index stays -1.
                            return false;
                        }
                        newGameSummaries.Add(newGameSummary);
                    }
                    else
                    {
                        newGameSummaries.Add(null);
                    }
                }
                // The list is swapped in only after every entry parsed, so the controller never
                // sees a half-built list.
                gameController.gameSummaryList = newGameSummaries;
                // GetInt yields 0 when the key is absent, so a missing index selects slot 0.
                gameController.currentGameIndex = PlayerPrefs.GetInt("currentGameIndex");
                ZalvaRa.Log("Current game index: " + gameController.currentGameIndex);
                // Make sure the display is updated
                gameController.gamesWindowBehaviour.CheckForUpdates();
                return true;
            }
            catch (Exception e)
            {
                ZalvaRa.LogError("Exception whilst loading serialized game summaries: " + e);
                Flurry.logError("DataStorage.LoadSummaries exception", "Exception whilst loading serialized game summaries: " + e);
            }
        }
        else
        {
            ZalvaRa.Log("No saved gameSummaries found");
        }

        return false;
    }

    public static void SaveModel()
    {
        // Writes the live model into the slot named by currentGameIndex.
        SaveModel(gameController.currentGameIndex, gameController.gameModel);

        // Also save the tutorial Helper if required
        if (gameController.tutorialHelper != null)
        {
            SaveTutorialHelper();
        }
    }

    public static void SaveModel(int a_index, GameModel a_gameModel)
    {
        Dictionary<string, object> dictionary = a_gameModel.Serialize(null);
        string text = MiniJSON.Json.Serialize(dictionary);
        // Keys are per slot: index 3 is stored under "gameModel_3", overwriting any earlier save
        // there.
        PlayerPrefs.SetString("gameModel_" + a_index, text);
        needToSavePrefs = true;
    }

    public static void SaveTutorialHelper()
    {
        object serializedHelper = gameController.tutorialHelper.Serialize();
        string text = MiniJSON.Json.Serialize(serializedHelper);
        // Keyed by currentGameIndex rather than a parameter, so the helper always lands in the
        // current slot.
        PlayerPrefs.SetString("tutorialHelper_" + gameController.currentGameIndex, text);
        needToSavePrefs = true;
    }

    public static GameModel ReadModel(int a_index)
    {
        // The default is null, and both null and an empty string are treated as no save.
        string text = PlayerPrefs.GetString("gameModel_" + a_index, null);
        if ((text != null) && (text != string.Empty))
        {
            try
            {
                GameModel newModel = new GameModel(gameController);
                object json = MiniJSON.Json.Deserialize(text);
                // A false result falls through to return null without logging, unlike the
                // exception path.
                if (newModel.Deserialize(json))
                {
                    return newModel;
                }
            }
            catch (Exception e)
            {
                ZalvaRa.LogError("Exception whilst loading serialized game model " + a_index + ": " + e);
                Flurry.logError("DataStorage.ReadModel exception", "Exception whilst loading serialized game model: " + e);
            }
        }
        else
        {
            ZalvaRa.Log("No saved gameModel " + a_index + " found");
        }

        return null;
    }

    /// <summary>
    /// currentGameIndex and gameModel change only when the read succeeds; on failure the controller
    /// keeps its previous game.
    /// </summary>
    public static bool LoadModel(int a_index)
    {
        GameModel newModel = ReadModel(a_index);

        if (newModel != null)
        {
            gameController.currentGameIndex = a_index;
            gameController.gameModel = newModel;
            return true;
        }
        return false;
    }

    public static bool LoadTutorialHelper()
    {
        // Reads the slot for currentGameIndex, so LoadModel must already have set the index for
        // the intended game.
        string text = PlayerPrefs.GetString("tutorialHelper_" + gameController.currentGameIndex, null);
        if ((text != null) && (text != string.Empty))
        {
            try
            {
                TutorialHelper newHelper = new TutorialHelper(gameController, gameController.notificationPanel);
                object json = MiniJSON.Json.Deserialize(text);
                if (newHelper.Deserialize(json))
                {
                    gameController.tutorialHelper = newHelper;
                    return true;
                }
            }
            catch (Exception e)
            {
                ZalvaRa.LogError("Exception whilst loading serialized tutorialHelper " + gameController.currentGameIndex + ": " + e);
                Flurry.logError("DataStorage.LoadTutorialHelper exception", "Exception whilst loading serialized tutorialHelper: " + e);
            }
        }
        else
        {
            ZalvaRa.Log("No saved tutorialHelper " + gameController.currentGameIndex + " found");
        }

        return false;
    }

    public static void DeleteModel(int a_index, bool a_sendResignation, bool a_destroyInCloud)
    {
        // The bound is the summary list's length, since slots are addressed by position in that
        // list.
        if (a_index < 0 || a_index >= gameController.gameSummaryList.Count)
        {
            Debug.LogError("Attempt to delete model " + a_index + ": out of range");
            return;
        }

        // If we're tracking this match, prepare to Resign or Destroy it
        if (gameController.gameSummaryList[a_index] != null && gameController.gameSummaryList[a_index].matchID != null)
        {
            // Reads the stored model rather than gameController.gameModel, so any slot can be
            // deleted, not just the current one.
            GameModel modelToDelete = ReadModel(a_index);
            if (modelToDelete != null)
            {
                // Stamps the model before it is handed to the cloud client in either branch.
                modelToDelete.SetTimestamp();
                if (modelToDelete.Player == null)
                {
                    // The player is yet to join. Destroy the match
                    gameController.cloudClient.DestroyMatch(modelToDelete);
                }
                else
                {
                    // The stored state becomes a resignation decided by the local tile colour:
                    // Dark gives DarkResigned, anything else gives LightResigned.
                    modelToDelete.state = (modelToDelete.Player.tileColour == TileColour.Dark) ? GameState.DarkResigned : GameState.LightResigned;
                    // Destroy takes precedence when both flags are true. With both false, the
                    // resigned state is set on a local copy only and then discarded.
                    if ((modelToDelete.matchID != null) && (a_destroyInCloud == true))
                    {
                        gameController.cloudClient.DestroyMatch(modelToDelete);
                    }
                    else if ((modelToDelete.matchID != null) && (a_sendResignation == true))
                    {
                        gameController.cloudClient.DeclareMatchDeleted(modelToDelete);
                    }
                }
            }
        }

        // The local keys are removed whether or not a cloud call was made. The summary list entry
        // is not touched here, so callers handle it separately.
        PlayerPrefs.DeleteKey("gameModel_" + a_index);
        PlayerPrefs.DeleteKey("tutorialHelper_" + a_index);
    }

    public static void SaveLocalPlayer()
    {
        // Only the identity part of the local player is stored, via SerializeIdentity.
        object identityObject = gameController.localPlayer.SerializeIdentity();
        string text = MiniJSON.Json.Serialize(identityObject);
        PlayerPrefs.SetString("localPlayer", text);
        needToSavePrefs = true;
    }

    public static bool LoadLocalPlayer()
    {
        // With no default given, GetString returns an empty string for a missing key, which the
        // check below treats as no save.
        string text = PlayerPrefs.GetString("localPlayer");
        if (!string.IsNullOrEmpty(text))
        {
            try
            {
                object localPlayerObject = MiniJSON.Json.Deserialize(text);
                Identity localPlayer = new Identity();
                if (!localPlayer.DeserializeIdentity(localPlayerObject))
                {
                    Debug.LogError("DeserializeIdentity failed whiles loading local player");
                    return false;
                }
                // The controller's player is replaced only after identity deserialization
                // succeeds.
                gameController.localPlayer = localPlayer;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Exception whilst loading serialized local player: " + e);
                Flurry.logError("DataStorage.LoadLocalPlayer exception", "Exception whilst loading serialized local player: " + e);
            }
        }
        else
        {
            Debug.LogWarning("No saved local player found");
        }

        return false;
    }

    public static void SaveLearningModel()
    {
        object learningModelObject = gameController.learningModel.Serialize();
        string text = MiniJSON.Json.Serialize(learningModelObject);
        PlayerPrefs.SetString("learningModel", text);
        // Clears the static change flag on LearningModel once its state has been staged, so it
        // reflects only edits made after this save.
        Mijnlieff.Model.LearningModel.hasChanged = false;
        needToSavePrefs = true;
    }

    public static bool LoadLearningModel()
    {
        // A missing key, an exception or a false Deserialize all fall through to the fresh-model
        // path below.
        string text = PlayerPrefs.GetString("learningModel", null);
        if (!string.IsNullOrEmpty(text))
        {
            try
            {
                LearningModel loadedLearningModel = new LearningModel();
                object learningModelObject = MiniJSON.Json.Deserialize(text);
                if (loadedLearningModel.Deserialize(learningModelObject))
                {
                    gameController.learningModel = loadedLearningModel;
                    return true;
                }
            }
            catch (Exception e)
            {
                ZalvaRa.LogWarning("Exception whilst loading serialized LearningModel: " + e);
                Flurry.logError("DataStorage.LoadLearningModel exception", "Exception whilst loading serialized LearningModel: " + e);
            }
        }

        // Fallback: a new LearningModel is installed and saved immediately. The method therefore
        // always returns true and always leaves a learning model in place.
        LearningModel newLearningModel = new LearningModel();
        gameController.learningModel = newLearningModel;
        SaveLearningModel();

        return true;
    }

    public static void SaveAchievements()
    {
        object achievementsObject = gameController.achievementManager.Serialize();
        string text = MiniJSON.Json.Serialize(achievementsObject);
        PlayerPrefs.SetString("achievementsManager", text);
        // Change tracking is cleared after serializing, so later edits mark the manager dirty
        // again.
        gameController.achievementManager.ClearHasChanged();
        needToSavePrefs = true;
        // Achievement changes also mark the cloud player data for writing.
        needToWriteCloudPlayerData = true;
    }

    public static bool LoadAchievements()
    {
        string text = PlayerPrefs.GetString("achievementsManager", null);
        if (!string.IsNullOrEmpty(text))
        {
            try
            {
                object achievementsObject = MiniJSON.Json.Deserialize(text);
                // Unlike the other loaders, this fills the existing manager in place instead of
                // building and swapping in a new one.
                if (gameController.achievementManager.Deserialize(achievementsObject))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                ZalvaRa.LogWarning("Exception whilst loading serialized achievementsManager: " + e);
                Flurry.logError("DataStorage.LoadAchievements exception", "Exception whilst loading serialized achievementsManager: " + e);
            }
        }
        else
        {
            ZalvaRa.Log("No saved achievementsManager found");
        }

        return false;
    }

    public static void SaveStatisticsModel()
    {
        object statisticsModelObject = gameController.statisticsModel.Serialize();
        string text = MiniJSON.Json.Serialize(statisticsModelObject);
        PlayerPrefs.SetString("statisticsModel", text);
        needToSavePrefs = true;
        // Statistics are mirrored to the cloud, like achievements, so this raises both flags.
        needToWriteCloudPlayerData = true;
    }

    public static bool LoadStatisticsModel()
    {
        string text = PlayerPrefs.GetString("statisticsModel", null);
        if (!string.IsNullOrEmpty(text))
        {
            try
            {
                StatisticsModel loadedStatisticsModel = new StatisticsModel();
                object statisticsModelObject = MiniJSON.Json.Deserialize(text);
                if (loadedStatisticsModel.Deserialize(statisticsModelObject))
                {
                    gameController.statisticsModel = loadedStatisticsModel;
                    return true;
                }
            }
            catch (Exception e)
            {
                ZalvaRa.LogWarning("Exception whilst loading serialized statisticsModel: " + e);
                Flurry.logError("DataStorage.LoadStatisticsModel exception", "Exception whilst loading serialized statisticsModel: " + e);
            }
        }
        else
        {
            ZalvaRa.Log("No saved statisticsModel found");
        }

        return false;
    }

    public static bool SaveInvitedFacebookFriendsList()
    {
        // The list of ID strings is serialized directly as a JSON array.
        string text = MiniJSON.Json.Serialize(gameController.invitedFacebookFriendsList);
        PlayerPrefs.SetString("invitedFB", text);
        needToSavePrefs = true;
        needToWriteCloudPlayerData = true;
        // Always returns true; nothing here can report failure.
        return true;
    }

    public static bool LoadInvitedFacebookFriendsList()
    {
        string text = PlayerPrefs.GetString("invitedFB", null);
        if (!string.IsNullOrEmpty(text))
        {
            try
            {
                List<object> json = MiniJSON.Json.Deserialize(text) as List<object>;
                if (json != null)
                {
                    foreach (object idObject in json)
                    {
                        string id = idObject as String;
                        // Merges into the current list instead of replacing it, skipping
                        // non-strings and duplicates. Example: stored ["a","b"] with the list
                        // holding ["b"] yields ["b","a"].
                        if ((id != null) && (!gameController.invitedFacebookFriendsList.Contains(id)))
                        {
                            gameController.invitedFacebookFriendsList.Add(id);
                        }
                    }
                    // Returns true for any array, including an empty one; a non-array value falls
                    // through to false.
                    return true;
                }
            }
            catch (Exception e)
            {
                ZalvaRa.LogWarning("Exception whilst loading serialized invitedFacebookFriendsList: " + e);
                Flurry.logError("DataStorage.LoadInvitedFacebookFriendsList exception", "Exception whilst loading serialized invitedFacebookFriendsList: " + e);
            }
        }
        else
        {
            ZalvaRa.Log("No saved invitedFacebookFriendsList found");
        }

        return false;
    }

    public static void SetEncryptedString(string a_key, string a_value)
    {
        // A new Encryption instance is built per call from the application password parameter, and
        // the ciphertext is stored as Base64 text.
        Encryption encryption = new Encryption(ApplicationParameters.exosetPassword);
        PlayerPrefs.SetString(a_key, encryption.EncryptToBase64(a_value));
    }

    public static string GetEncryptedString(string a_key, string a_default)
    {
        Encryption encryption = new Encryption(ApplicationParameters.exosetPassword);
        string encryptedText = PlayerPrefs.GetString(a_key, null);
        // An absent key returns the default. A present value is decrypted without a catch here, so
        // decryption errors reach the caller.
        if (encryptedText != null)
        {
            return encryption.DecryptFromBase64(encryptedText);
        }
        return a_default;
    }
}
