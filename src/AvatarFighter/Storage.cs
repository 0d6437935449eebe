/*
 * Finds a storage device and opens the game's container in two asynchronous steps. Initialize
 * shows the device selector, and StorageCallback handles the completion of both the selector and
 * the container open, branching on State to tell which step finished. The device and container sit
 * in public static fields shared with the rest of the game. Once a container opens, the callback
 * loads the saved player settings, applies them to the player, and starts or stops the menu music.
 * Dispose clears both fields and sets State back to Default.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;

namespace AvatarFighter
{
    public static class Storage
    {
        /// <summary>
        /// The normal path is Default, FindingDevice, FindingContainer, Ready; NoDevice and
        /// NoContainer are end states that only Dispose or a new Initialize move away from.
        /// </summary>
        public enum StorageState { Default, FindingDevice, NoDevice, FindingContainer, NoContainer, Ready};

        /// <summary>
        /// Name of the container opened on the chosen device.
        /// </summary>
        const string GameName = "Avatar Fighter Online";

        /// <summary>
        /// StorageCallback switches on this value to decide which asynchronous step has just
        /// completed.
        /// </summary>
        public static StorageState State;

        public static StorageDevice StorageDevice;
        public static StorageContainer StorageContainer;

        /// <summary>
        /// Handles all the nessesary initializing to find the StorageDevice and StorageContainer for this
        /// game instance.
        /// </summary>
        /// <param name="idx">The controller that will make the choice of StorageDevice</param>
        public static void Initialize(PlayerIndex idx)
        {
            try
            {
                // Set before the selector call so the callback takes its device branch.
                State = StorageState.FindingDevice;
                StorageDevice.BeginShowSelector(idx,StorageCallback,null);
            }
            catch (Exception e)
            {
                // If the selector can't be shown, the error is logged and nothing retries it here.
                State = StorageState.NoDevice;
                Game1.Log(e.Message);
            }
        }

        /// <summary>
        /// Disposes of the current container and device info, setting State back to default.
        /// </summary>
        public static void Dispose()
        {
            // Only the container is disposed; the device reference is simply dropped.
            if (StorageContainer != null && !StorageContainer.IsDisposed)
                StorageContainer.Dispose();

            StorageContainer = null;
            StorageDevice = null;
            State = StorageState.Default;
        }

        public static void StorageCallback(IAsyncResult result)
        {
            switch (State)
            {
                case StorageState.FindingDevice:
                    // If the result is null or incomplete, StorageDevice keeps its earlier value,
                    // which is null at startup or after Dispose.
                    if (result != null && result.IsCompleted)
                    {
                        StorageDevice = StorageDevice.EndShowSelector(result);
                    }

                    // A device that was chosen but is no longer connected counts as no device.
                    if (StorageDevice != null && StorageDevice.IsConnected)
                    {
                        State = StorageState.FindingContainer;
                        try
                        {
                            // The same callback is reused, and the State change above sends its
                            // next call to the FindingContainer branch.
                            StorageDevice.BeginOpenContainer(GameName, StorageCallback, null);
                        }
                        catch
                        {
                            State = StorageState.NoContainer;
                        }
                    }
                    else
                    {
                        State = StorageState.NoDevice;
                    }
                    return;

                case StorageState.FindingContainer:
                    if (result != null && result.IsCompleted)
                    {
                        try
                        {
                            // Ready is set only when EndOpenContainer returns; if it throws, the
                            // container is nulled and the code below sets NoContainer.
                            StorageContainer = StorageDevice.EndOpenContainer(result);
                            
                            State = StorageState.Ready;
                        }
                        catch
                        {
                            StorageContainer = null;
                        }
                    }

                    if (StorageContainer != null)
                    {
                        // The settings are loaded from the container first, and UpdatePlayer then
                        // applies them to Game1.Player.
                        Game1.MainPlayerSettings = MainPlayerSettings.ReadSettings(StorageContainer);
                        Game1.MainPlayerSettings.UpdatePlayer(Game1.Player);

                        if (Game1.musicEnabled == true)
                        {
                            // Music is started only when nothing is playing, so a track already
                            // running isn't restarted.
                            if (Game1.music == null || Game1.music.IsPlaying == false)
                            {
                                Sound.PlayMusic(Sounds.MenuMusic);
                            }
                        }
                        else
                            Sound.StopMusic(AudioStopOptions.AsAuthored);
                    }
                    else
                    {
                        State = StorageState.NoContainer;
                    }
                    break;
            }
        }
    }
}
