/*
 * Draws the loading texture centred on a black back buffer on every Update, scaled by the ratio of
 * the real back-buffer size to the game's logical screen size. On its first Update it also posts
 * one AfterLoadingScreen message to the game's message list. All drawing happens in Update, not
 * Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Neon_Paddles.Screens
{
    public class LoadingScreen : DrawableGameComponent
    {
        private Game1 game;
        private bool bDrawn;

        public LoadingScreen(Game game) : base(game)
        {
            this.game = (Game1)game;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // A null render target sends the image straight to the back buffer.
            this.game.GraphicsDevice.SetRenderTarget(null);
            this.game.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);
            this.game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Example: a 1280-wide back buffer and a logical width of 1920 give scaleX 0.667, so a
            // 300-pixel texture is drawn 200 wide starting at 640 − 100 = 540.
            float scaleX = this.game.GraphicsDevice.PresentationParameters.BackBufferWidth / (float)Game1.ScreenSizeWidth;
            float scaleY = this.game.GraphicsDevice.PresentationParameters.BackBufferHeight / (float)Game1.ScreenSizeHeight;
            int x = (this.game.GraphicsDevice.PresentationParameters.BackBufferWidth >> 1) - (int)((this.game.LoadingTexture.Width >> 1) * scaleX);
            int y = (this.game.GraphicsDevice.PresentationParameters.BackBufferHeight >> 1) - (int)((this.game.LoadingTexture.Height >> 1) * scaleY);
            this.game.SpriteBatch.Draw(this.game.LoadingTexture, new Rectangle(x, y, (int)(this.game.LoadingTexture.Width * scaleX), (int)(this.game.LoadingTexture.Height * scaleY)), Color.White);
            
            this.game.SpriteBatch.End();

            // The flag makes the message go out once, after the first loading image has been
            // issued.
            if (!bDrawn)
            {            
                this.game.Messages.Add(new Game1.Message(Game1.Message.MessageType.AfterLoadingScreen, null));
                bDrawn = true;
            }

            base.Update(gameTime);
        }
    }
}
