/*
 * Keeps the user options (music volume and the on-screen play area) and writes them, together with
 * the high-score table, to a binary file in a storage container picked through the Guide device
 * selector. The selector runs asynchronously, and its End callbacks store the chosen device in
 * StorageOptions; the Load and Save variants then call Load or Save. Load and Save need
 * StorageOptions set first and report any exception as false. Every ScreenArea assignment goes
 * through the clamping setter, including those in ResetScreenArea and Load.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using GamerServices = Microsoft.Xna.Framework.GamerServices;

namespace Neon_Paddles
{
	public class GameConfig
	{
		private const UInt32 version = 1;

		private HighScores scores;

		public Int32 MusicVolume { get; set; }

		private Rectangle _screenArea;
		/// <summary>
		/// The setter clamps X to [0, W/4], Y to [0, H/4] and Width to [W/2, W], and ignores
		/// value.Height. If ScreenSizeWidth were 1280, a width of 500 would become 640, and the
		/// height 360.
		/// </summary>
		public Rectangle ScreenArea
		{
			get
			{
				return _screenArea;
			}
			set
			{
				_screenArea.X = value.X;
				if (_screenArea.X < 0)
				{
					_screenArea.X = 0;
				}
				if (_screenArea.X > (int)(Game1.ScreenSizeWidth*0.25f))
				{
					_screenArea.X = (int)(Game1.ScreenSizeWidth*0.25f);
				}
				_screenArea.Y = value.Y;
				if (_screenArea.Y < 0)
				{
					_screenArea.Y = 0;
				}
				if (_screenArea.Y > (int)(Game1.ScreenSizeHeight*0.25f))
				{
					_screenArea.Y = (int)(Game1.ScreenSizeHeight*0.25f);
				}
				_screenArea.Width = value.Width;
				if (_screenArea.Width < (int)(Game1.ScreenSizeWidth * 0.5f))
				{
					_screenArea.Width = (int)(Game1.ScreenSizeWidth * 0.5f);
				}
				if (_screenArea.Width > Game1.ScreenSizeWidth)
				{
					_screenArea.Width = Game1.ScreenSizeWidth;
				}
				_screenArea.Height = (int)(_screenArea.Width * 9f / 16f);
			}
		}
        public StorageDevice StorageOptions { get; set; }

		public GameConfig(HighScores scores)
		{
			StorageOptions = null;
			this.scores = scores;

			SetDefault();
		}

		public void SetDefault()
		{
			MusicVolume = (int)Game1.MusicVolume.Medium;
			ResetScreenArea();
		}

		/// <summary>
		/// Scales the stored area from the design resolution to the given size, with separate X and
		/// Y ratios. For a target 1.5 times the design size, X 64 becomes 96.
		/// </summary>
		public Rectangle ComputeScreenSize(Int32 width, Int32 height)
		{
			Rectangle area = new Rectangle(_screenArea.X, _screenArea.Y, _screenArea.Width, _screenArea.Height);

			Single ratioX = (Single)width / Game1.ScreenSizeWidth;
			Single ratioY = (Single)height / Game1.ScreenSizeHeight;

			area.X = (Int32)(_screenArea.X * ratioX);
			area.Y = (Int32)(_screenArea.Y * ratioY);
			area.Width = (Int32)(_screenArea.Width * ratioX);
			area.Height = (Int32)(_screenArea.Height * ratioY);

			return area;
		}

		public void ResetScreenArea()
		{
			Rectangle area = ScreenArea;

			area.X = (int)(Game1.ScreenSizeWidth * 0.05f);
			// The shift doubles the margin, leaving 5% on each side. Height comes from the setter.
			area.Width = Game1.ScreenSizeWidth - (area.X << 1);

			area.Y = (int)(Game1.ScreenSizeHeight * 0.05f);
			ScreenArea = area;
		}

        /// <summary>
        /// Returns false if the Guide is already open or BeginShow throws. True only means the
        /// selector was started, not that a device was chosen.
        /// </summary>
        bool SelectStorageFunc(AsyncCallback function)
        {
            if (GamerServices.Guide.IsVisible)
            {
                return false;
            }

            try
            {
                GamerServices.Guide.BeginShowStorageDeviceSelector(function, null);
            }
            catch (Exception)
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

		/// <summary>
		/// File layout: a uint version, then int volume, X, Y and Width, then a name and score for
		/// each entry. Height is not stored, because the setter derives it.
		/// </summary>
		public bool Save()
		{
			try
			{
				using StorageContainer container = StorageOptions.OpenContainer("Neon Paddles");

				string filename = Path.Combine(container.Path, "options.sav");

                using (Stream stream = File.Open(filename, FileMode.Create))
                {
                    BinaryWriter writer = new BinaryWriter(stream);

                    writer.Write(version);
                    writer.Write(MusicVolume);
                    writer.Write(_screenArea.X);
                    writer.Write(_screenArea.Y);
                    writer.Write(_screenArea.Width);

                    foreach (var item in scores)
                    {
                        writer.Write(item.Name);
                        writer.Write(item.Score);
                    }
                    writer.Close();
                    stream.Close();
                }
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads exactly HighScores.capacity score entries. A shorter file throws and returns false
		/// after volume and area have already been applied and the scores cleared.
		/// </summary>
		public bool Load()
		{
			try
			{
				using StorageContainer container = StorageOptions.OpenContainer("Neon Paddles");

				string filename = Path.Combine(container.Path, "options.sav");

				if (!File.Exists(filename))
				{
					return false;
				}

                using (Stream stream = File.Open(filename, FileMode.Open))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    // The version is read only to advance the stream; its value is ignored.
                    reader.ReadUInt32();
                    MusicVolume = reader.ReadInt32();
                    Rectangle loadedArea = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), 0);
                    loadedArea.Height = (int)(_screenArea.Width * 9/16f);
                    ScreenArea = loadedArea;
					scores.Clear();
					for (int i = 0; i < HighScores.capacity; ++i)
					{
						scores.Add(reader.ReadString(), reader.ReadUInt32());
					}

                    reader.Close();
                    stream.Close();
                }
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		void EndSelectStorage(IAsyncResult result)
        {
            StorageOptions = GamerServices.Guide.EndShowStorageDeviceSelector(result);
        }
		
		/// <summary>
		/// Runs when the selector completes. The result of Load, and of Save below, is discarded.
		/// </summary>
		void EndSelectStorageLoad(IAsyncResult result)
		{
			StorageOptions = GamerServices.Guide.EndShowStorageDeviceSelector(result);
			Load();
        }
		
		void EndSelectStorageSave(IAsyncResult result)
		{
			StorageOptions = GamerServices.Guide.EndShowStorageDeviceSelector(result);
			Save();
		}
	}
}
