// Working replacement for the EasyStorage library's save device, which sat on XNA's Xbox storage.
// This machine has one storage: a folder per player and container under the user's local data
// folder (Environment.SpecialFolder.LocalApplicationData; on Linux $XDG_DATA_HOME or
// ~/.local/share), so files stay between runs.
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public enum Language { English }

    public static class EasyStorageSettings
    {
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }

    public enum SaveDeviceEventResponse { Nothing, Prompt, Force }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public class PlayerSaveDevice : GameComponent
    {
        readonly PlayerIndex player;
        string folder;

        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

        public PlayerSaveDevice(PlayerIndex player)
            : base(null)
        {
            this.player = player;
        }

        public bool IsReady
        {
            get { return folder != null; }
        }

        public bool IsBusy
        {
            get { return false; }
        }

        /// <summary>
        /// There is only this machine's storage, so it is chosen at once.
        /// </summary>
        public void PromptForDevice()
        {
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AssemblyLine", player.ToString());
        }

        string PathOf(string container, string file)
        {
            return Path.Combine(folder, container, file);
        }

        public void Save(string container, string file, Action<Stream> saveAction)
        {
            Directory.CreateDirectory(Path.Combine(folder, container));
            using (FileStream stream = File.Create(PathOf(container, file)))
            {
                saveAction(stream);
            }
        }

        public void Load(string container, string file, Action<Stream> loadAction)
        {
            using (FileStream stream = File.OpenRead(PathOf(container, file)))
            {
                loadAction(stream);
            }
        }

        public bool FileExists(string container, string file)
        {
            return File.Exists(PathOf(container, file));
        }

        /// <summary>
        /// The names of the files in the container that match the pattern.
        /// </summary>
        public string[] GetFiles(string container, string pattern)
        {
            string path = Path.Combine(folder, container);
            if (!Directory.Exists(path))
                return new string[0];
            return Directory.GetFiles(path, pattern).Select(Path.GetFileName).ToArray();
        }

        public void Delete(string container, string file)
        {
            File.Delete(PathOf(container, file));
        }
    }
}
