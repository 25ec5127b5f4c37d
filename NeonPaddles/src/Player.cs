/*
 * Keeps one signed-in gamer's progress and saves or loads it as a small binary file. Progress is a
 * high score and a level that only rise through their setters, plus a bitmask of objectives. A
 * storage device must be chosen first: the SelectStorage methods open the platform's device
 * selector, and their callbacks store the device and optionally load or save straight away. Save
 * and Load run synchronously and report any exception as false instead of throwing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;

namespace Neon_Paddles
{
    public class Player
    {
        public enum ObjectivesType
        {
            LastStage = 0x0001
        }

        /// <summary>
        /// Written first in the save file; Load reads it and discards it.
        /// </summary>
        private const uint version = 0x00000001;
        private uint _highScore = 0;
        private int _level = 0;
        public SignedInGamer Gamer
        { get; private set; }
        public uint HighScore
        { 
            get { return _highScore; }
            // The setter keeps the larger of the old and new values, so assigning 500 and then 300
            // leaves 500; Level behaves the same way.
            set { _highScore = Math.Max(_highScore, value); }
        }
        public int Level
        { 
            get { return _level; }
            set { _level = Math.Max(_level, value); }
        }
        public uint Objectives
        { get; private set; }
        StorageDevice storagePlayer = null;

        public Player(SignedInGamer gamer)
        {
            Gamer = gamer;            
        }

        public void AddObjective(ObjectivesType objective)
        {
            Objectives |= (uint)objective;         
        }

        public bool CheckObjective(ObjectivesType objective)
        {
            // True only when every bit of the given objective is set.
            if ((Objectives & (uint)objective) == (uint)objective)
            {
                return true;
            }
            return false;
        }

        //if method fails for any reason the function doesn't perform any operation
        //returns whether call for EndSelectStorageXXX was successful or not
        private bool SelectStorageFunc(AsyncCallback function)
        {
            // Returns false without opening the selector while the Guide is already shown, or if
            // the call throws. True means only that the selector was started; the device arrives
            // later through the callback.
            if (!Guide.IsVisible)
            {
                try
                {
                    Guide.BeginShowStorageDeviceSelector(Gamer.PlayerIndex, function, null);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        public bool SelectStorage()
        {
            return SelectStorageFunc(EndSelectStorage);
        }

        public bool SelectStorageLoad()
        {
            return SelectStorageFunc(EndSelectStorageLoad);
        }

        public bool SelectStorageSave()
        {
            return SelectStorageFunc(EndSelectStorageSave);
        }
        
        //load and save operations are synchronized, they return true if managed to save or load (respectively), else false.
        public bool Save()
        {
            // With no device selected storagePlayer is null, and the resulting exception makes
            // Save return false.
            try
            {
                using StorageContainer container = storagePlayer.OpenContainer("Neon Paddles");
                string fileName = System.IO.Path.Combine(container.Path, "playerdata.sav");
                using System.IO.FileStream file = System.IO.File.Open(fileName, System.IO.FileMode.OpenOrCreate);
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(file);

                // The record is 16 bytes: version, high score, level and objectives, four bytes
                // each, written over the start of the file.
                writer.Write(version);
                writer.Write(HighScore);
                writer.Write(Level);
                writer.Write(Objectives);

                writer.Close();
                file.Close();

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        
        public bool Load()
        {
            try
            {
                using StorageContainer container = storagePlayer.OpenContainer("Neon Paddles");
                string fileName = System.IO.Path.Combine(container.Path, "playerdata.sav");

                // A missing save file returns false and leaves the in-memory values untouched.
                if (System.IO.File.Exists(fileName))
                {
                    using System.IO.FileStream file = System.IO.File.Open(fileName, System.IO.FileMode.Open);
                    System.IO.BinaryReader reader = new System.IO.BinaryReader(file);

                    // Fields are read in Save's order with the version skipped. HighScore and
                    // Level go through their max-keeping setters, so loading never lowers values
                    // already held, while Objectives is replaced outright.
                    reader.ReadUInt32();
                    HighScore = reader.ReadUInt32();
                    Level = reader.ReadInt32();
                    Objectives = reader.ReadUInt32();

                    reader.Close();
                    file.Close();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }        

        //local asyncronous functions
        private void EndSelectStorage(IAsyncResult result)
        {
            // Stores the chosen device for later Save and Load calls.
            storagePlayer = Guide.EndShowStorageDeviceSelector(result);
        }

        //Starts the loading after storage selected
        private void EndSelectStorageLoad(IAsyncResult result)
        {
            storagePlayer = Guide.EndShowStorageDeviceSelector(result);
            // The success of Load is not reported anywhere here; EndSelectStorageSave does the
            // same with Save.
            Load();
        }

        //Starts the saving after storage selected
        private void EndSelectStorageSave(IAsyncResult result)
        {
            storagePlayer = Guide.EndShowStorageDeviceSelector(result);
            Save();
        }
    }

}
