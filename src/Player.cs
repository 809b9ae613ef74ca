/*
 * Holds the signed-in profile, its save device and the unlock table as static state for the whole
 * game. Initialize reads the unlock table from Content/Machine/Unlocks.txt, finds the gamer for
 * the current player index and, when signed in outside trial mode, creates a PlayerSaveDevice and
 * prompts for storage; Update reruns Initialize when sign-in changes, the guide closes or trial
 * mode ends. Save and Load keep GameData in the PlayerData file of the Assembly Line container,
 * level files use the Assembly Line Level Data container, and the Old methods use the first one.
 * UpdateLocks turns a level into the set of unlocked keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using EasyStorage;
using Managers;
using System.Text;
using System.IO;

namespace AssemblyLine
{
    class Player
    {
        /// <summary>
        /// Unlocked holds the keys whose unlock level has been reached; UnlockLevel maps each key
        /// from the unlock file to the level that unlocks it, and both are rebuilt rather than
        /// updated in place.
        /// </summary>
        static List<string> Unlocked = new List<string>(24);
        static List<string> Locked = new List<string>(24);
        static Dictionary<string, int> UnlockLevel = new Dictionary<string, int>(24);

        static PlayerSaveDevice psd;
        static bool waitingForGuide = false;
        static StringBuilder name = new StringBuilder(20);
        static bool changed = false;
        static SignedInGamer signedGamer;
        static bool signedIn = false;
        static bool isTrial;
        /// <summary>
        /// Set when the saved data could not be read, so Save does not write over it with level 1.
        /// </summary>
        static bool loadFailed = false;
        /// <summary>
        /// Stored in GameData rather than here, so GameData.Read during Load changes this value and
        /// GameData.Write during Save persists it.
        /// </summary>
        public static int HighestLevel
        {
            get { return GameData.HighestLevel; }
            set { GameData.HighestLevel = value; }
        }
        public static string Name { get { return name.ToString(); } }
        public static bool CanPurchase
        {
            get
            {
                if (!signedIn)
                    return false;

                if (signedGamer == null)
                    return false;
                return signedGamer.Privileges.AllowPurchaseContent;
            }
        }
        /// <summary>
        /// A guest is always ready; a signed-in player is ready with no save device, or when the
        /// device is not busy and reports ready, since &amp;&amp; binds tighter than ||.
        /// </summary>
        public static bool IsReady
        {
            get
            {
                if (!signedIn)
                    return true;
                return (psd == null || !psd.IsBusy && psd.IsReady);
            }
        }

        /// <summary>
        /// Retruns true if a change of user has occured since the last time this function was called
        /// </summary>
        public static bool Changed
        {
            // Reading clears the flag, so only the first read after an Initialize returns true; a
            // second read in the same frame returns false.
            get
            {
                bool changedOut = changed;
                changed = false;
                return changedOut;
            }
        }

        public static bool SignedIn
        {
            get { return signedIn; }
        }

        /// <summary>
        /// The checks run in order: trial mode ending restarts everything and returns early, the
        /// save device then gets its update with any exception dropped, a closed guide retries a
        /// deferred Initialize, and finally a mismatch between signedIn and whether a gamer is
        /// present for the current player triggers Initialize.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            if (isTrial && !Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                Initialize();
                return;
            }
            if(psd != null)
                try
                {
                    psd.Update(gameTime);
                }catch { }
            if (waitingForGuide && !Guide.IsVisible)
            {
                Initialize();
            }
            if (signedIn)
            {
                if (GetGamer(ScreenManager.inputManager.CurrentPlayer) == null && !waitingForGuide)
                    Initialize();
            }
            else
            {
                if (GetGamer(ScreenManager.inputManager.CurrentPlayer) != null && !waitingForGuide)
                    Initialize();
            }
            
        }

        public static void Uninitialize()
        {
            if (psd != null && ScreenManager.game.Components.Contains(psd))
            {

                ScreenManager.game.Components.Remove(psd);
                psd.DeviceSelectorCanceled -= (s, e) => e.Response = SaveDeviceEventResponse.Force;
                psd.DeviceDisconnected -= (s, e) => e.Response = SaveDeviceEventResponse.Force;
            }
            psd = null;
            name.Length = 0;
            HighestLevel = 1;
        }

        public static void Initialize()
        {
            Initialize(true);
        }
        /// <summary>
        /// HighestLevel is reset before the guide check, so even a deferred call leaves level 1;
        /// while the guide is open nothing else happens and waitingForGuide makes Update retry once
        /// it closes.
        /// </summary>
        public static void Initialize(bool showSelector)
        {
            isTrial = Guide.IsTrialMode;
            HighestLevel = 1;
            if(Guide.IsVisible)
            {
                waitingForGuide = true;
                return;
            }

            // Each line must be key,level: the text before the first comma becomes the key and the
            // second field must parse as an int, so a malformed line throws and a repeated key
            // makes Dictionary.Add throw.
            StreamReader UnlockReader = new StreamReader("Content/Machine/Unlocks.txt");
            Unlocked.Clear();
            Locked.Clear();
            UnlockLevel.Clear();
            while (!UnlockReader.EndOfStream)
            {
                string line = UnlockReader.ReadLine();
                string[] s = line.Split(',');
                UnlockLevel.Add(s[0], int.Parse(s[1]));
            }
            UnlockReader.Close();

            SignedInGamer Gamer;
            waitingForGuide = false;
            name.Length = 0;
            
            Gamer = GetGamer(ScreenManager.inputManager.CurrentPlayer);
            // Set on every pass that reaches here, signed in or not, so Changed reports true once
            // afterwards.
            changed = true;
            // With no gamer for the current player the game runs as a guest named Player with no
            // save device and with unlocks computed for level 1.
            if (Gamer == null)
            {
                signedGamer = null;
                signedIn = false;
                name.Append("Player");
                if(psd != null && ScreenManager.game.Components.Contains(psd))
                {
                    ScreenManager.game.Components.Remove(psd);
                    psd.DeviceSelectorCanceled -= (s, e) => e.Response = SaveDeviceEventResponse.Force;
                    psd.DeviceDisconnected -= (s, e) => e.Response = SaveDeviceEventResponse.Force;
                }
                psd = null;
                HighestLevel = 1;
                UpdateLocks();
                return;
            }

            signedIn = true;

            signedGamer = Gamer;
            name.Append(Gamer.Gamertag);
            // The selector is only shown outside trial mode and when asked for; nothing is loaded
            // here, so HighestLevel stays 1 until Load runs against the chosen device.
            if (showSelector && !isTrial)
            {
                // A device from an earlier Initialize is replaced, not left registered beside it.
                if (psd != null)
                    ScreenManager.game.Components.Remove(psd);
                psd = new PlayerSaveDevice(ScreenManager.inputManager.CurrentPlayer);
                ScreenManager.game.Components.Add(psd);
                psd.DeviceSelectorCanceled += (s, e) => e.Response = SaveDeviceEventResponse.Force;
                psd.DeviceDisconnected += (s, e) => e.Response = SaveDeviceEventResponse.Force;
                psd.PromptForDevice();

            }
        }


        /// <summary>
        /// Returns the first signed-in gamer whose PlayerIndex matches, or null when that
        /// controller has no profile signed in.
        /// </summary>
        public static SignedInGamer GetGamer(PlayerIndex CurrPlayer)
        {
            foreach (SignedInGamer g in SignedInGamer.SignedInGamers)
                if (g.PlayerIndex == CurrPlayer)
                    return g;
            return null;
        }

        /// <summary>
        /// Writing is skipped in trial mode, for guests and after a failed Load; exceptions from
        /// the device are dropped, so a failed save leaves no trace for the caller.
        /// </summary>
        public static void Save()
        {
            if (Guide.IsTrialMode)
                return;
            if (!signedIn || loadFailed)
                return;
            if (psd.IsReady)
            {
                try
                {
                    psd.Save("Assembly Line",
                            "PlayerData",
                            (stream) =>
                            {
                                using (StreamWriter writer = new StreamWriter(stream))
                                {
                                    GameData.Write(writer);
                                }
                            });
                }
                catch { }
            }
        }
        /// <summary>
        /// loadFailed is cleared only once the device is ready, then set again by any exception.
        /// When the PlayerData file is missing, Save first writes the current GameData, normally
        /// level 1 from Initialize, so the load that follows reads that back.
        /// </summary>
        public static void Load()
        {
            if (Guide.IsTrialMode)
                return;
            if (!signedIn)
                return;
            if (!psd.IsReady)
                return;
            loadFailed = false;
            try
            {
                if (!psd.FileExists("Assembly Line", "PlayerData"))
                    Save();
                psd.Load("Assembly Line",
                            "PlayerData",
                            (stream) =>
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    GameData.Read(reader);
                                }
                            });
            }
            catch { loadFailed = true; }

            UpdateLocks(HighestLevel);
        }

        public static bool FileExistsOld(string File)
        {
            if (!signedIn)
                return false;
            if (!IsReady)
                return false;
            try
            {
                return psd.FileExists("Assembly Line", File);
            }
            catch { return false; }
        }

        /// <summary>
        /// Unlike FileExistsOld this looks in the level data container; a guest, a device not yet
        /// ready or any exception gives false.
        /// </summary>
        public static bool FileExists(string File)
        {
            if (!signedIn)
                return false;
            if (!IsReady)
                return false;
            try
            {
                return psd.FileExists("Assembly Line Level Data", File);
            }
            catch { return false; }
        }

        public static void WriteLevel(string File, Assembly A)
        {
            if (Guide.IsTrialMode)
                return;
            if (!signedIn)
                return;
            if (psd == null)
                return;
            // A failed write reaches the caller, which keeps the level number for a retry.
            psd.Save("Assembly Line Level Data", File, (stream) => 
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        A.SaveLevel(writer);
                    }
                });
        }

        /// <summary>
        /// Same container as WriteLevel, but the Assembly writes through SaveDesired and any
        /// exception is dropped instead of reaching the caller.
        /// </summary>
        public static void WriteLevelDesired(string File, Assembly A)
        {
            if (Guide.IsTrialMode)
                return;
            if (!signedIn)
                return;
            if (psd == null)
                return;
            try
            {
                psd.Save("Assembly Line Level Data", File, (stream) =>
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        A.SaveDesired(writer);
                    }
                });
            }
            catch { }
        }

        public static int GetHighestEditorLevelOld()
        {
            if (Guide.IsTrialMode)
                return 0;
            if (!signedIn)
                return 0;
            if (psd == null)
                return 0;
            try
            {
                return psd.GetFiles("Assembly Line", "*.Level").Count()+100;

            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns 100 plus the number of .Level files in the level data container, for example 103
        /// with three files; with no device, a guest, trial mode or an error it returns 100, the
        /// same as an empty container.
        /// </summary>
        public static int GetHighestEditorLevel()
        {
            if (Guide.IsTrialMode)
                return 100;
            if (!signedIn)
                return 100;
            if (psd == null)
                return 100;
            try
            {
                return psd.GetFiles("Assembly Line Level Data", "*.Level").Count() + 100;

            }
            catch
            {
                return 100;
            }
        }

        public static string[] GetLevelList()
        {
            if (Guide.IsTrialMode)
                return null;
            if (!signedIn)
                return null;
            if (psd == null)
                return null;
            try
            {
                return psd.GetFiles("Assembly Line Level Data", "*.Level");
            }
            catch { return null; }
        }

        public static bool ReadLevelOld(string File, Assembly A)
        {
            if (Guide.IsTrialMode)
                return false;
            if (!signedIn)
                return false;
            if (psd == null)
                return false;
            try
            {
                psd.Load("Assembly Line", File, (stream) =>
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        A.LoadLevel(reader);
                    }
                });
                return true;
            }
            catch{ return false; }
        }

        /// <summary>
        /// True means only that the load call returned without throwing; an exception from the
        /// device or from LoadLevel gives false.
        /// </summary>
        public static bool ReadLevel(string File, Assembly A)
        {
            if (Guide.IsTrialMode)
                return false;
            if (!signedIn)
                return false;
            if (psd == null)
                return false;
            try
            {
                psd.Load("Assembly Line Level Data", File, (stream) =>
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        A.LoadLevel(reader);
                    }
                });
                return true;
            }
            catch { return false; }
        }

        public static bool DeleteOld(string File)
        {
            if (psd == null)
                return false;
            try
            {
                psd.Delete("Assembly Line", File);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the read and write methods this does not check trial mode or sign-in, only that a
        /// save device exists.
        /// </summary>
        public static bool Delete(string File)
        {
            if (psd == null)
                return false;
            try
            {
                psd.Delete("Assembly Line Level Data", File);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool IsUnlocked(string key)
        {
            return Unlocked.Contains(key);
        }
        public static void UpdateLocks()
        {
            UpdateLocks(HighestLevel);
        }

        /// <summary>
        /// Rebuilds Unlocked from scratch: a key is unlocked when its level is above 0 and at most
        /// Level, so with Level 3 a key set to 3 is unlocked, one set to 4 is not, and one set to 0
        /// never is.
        /// </summary>
        public static void UpdateLocks(int Level)
        {
            Unlocked.Clear();
            Locked.Clear();
            foreach (KeyValuePair<string, int> kvp in UnlockLevel)
            {
                if (kvp.Value > 0 && kvp.Value <= Level)
                {
                    Locked.Remove(kvp.Key);
                    Unlocked.Add(kvp.Key);
                }
            }
        }

        /// <summary>
        /// True only when some key unlocks at exactly this level, not at any level up to it.
        /// </summary>
        public static bool HasUnlocks(int Level)
        {
            foreach (KeyValuePair<string, int> kvp in UnlockLevel)
                if (kvp.Value == Level)
                    return true;
            return false;
        }
    }
    public static class GameData
    {
        static float Version = 0.1f;
        static int highestLevel;

        public static int HighestLevel
        {
            get { return highestLevel; }
            set { highestLevel = value; }
        }

        /// <summary>
        /// Writes two lines, the version formatted with the invariant culture and then the highest
        /// level, which is the layout Read expects.
        /// </summary>
        public static void Write(StreamWriter writer)
        {
            writer.WriteLine(Version.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteLine(highestLevel);
        }

        public static void Read(StreamReader reader)
        {
            using (reader)
            {
                string version = reader.ReadLine();
                // A comma is turned into a dot so a version written with a comma decimal separator
                // still parses under the invariant culture.
                if(version.Contains(','))
                    version = version.Replace(',', '.');
                float VersionIn = float.Parse(version, System.Globalization.CultureInfo.InvariantCulture);
                
                // A missing or non-numeric second line throws here, which Load catches and records
                // in loadFailed.
                highestLevel = int.Parse(reader.ReadLine());
            }
        }
    }
}
