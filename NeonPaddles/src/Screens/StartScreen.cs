/*
 * Drives startup. Initialize queues an options load and posts LoadMainContent under the shared
 * message mutex. Each Update then waits for MaincontentLoaded and posts MenuScreen once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Neon_Paddles.Screens
{
	public class StartScreen : GameComponent
	{
		private Game1 game;

		private bool bMenuScreenSent;

		public StartScreen(Game game)
			: base(game)
		{
			this.game = (Game1)game;
		}

		public override void Initialize()
		{
			game.Operations.Add(Game1.OperationType.LoadOptions);
			// Messages is shared under mutexMessages. A Mutex must be released by the thread that
			// acquired it, so each WaitOne here is paired with ReleaseMutex.
			Game1.mutexMessages.WaitOne();
			game.Messages.Add(new Game1.Message(Game1.Message.MessageType.LoadMainContent, null));
			Game1.mutexMessages.ReleaseMutex();
			base.Initialize();
		}

		public override void Update(GameTime gameTime)
		{
			if (game.MaincontentLoaded)
			{
				// The flag keeps MenuScreen from being posted on every later frame.
				if (!bMenuScreenSent)
				{
					Game1.mutexMessages.WaitOne();
					game.Messages.Add(new Game1.Message(Game1.Message.MessageType.MenuScreen, null));
					Game1.mutexMessages.ReleaseMutex();
					bMenuScreenSent = true;
				}
			}
			base.Update(gameTime);
		}
	}
}
