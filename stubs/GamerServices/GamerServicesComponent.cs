// Stand-in for the console's GamerServicesComponent, which MonoGame lacks: each frame it answers the
// Guide's open box or pane from the pads and signs out gamers whose pad is unplugged.
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();

            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; ++index)
            {
                if (Gamer.SignedInGamers[index] != null && !GamePad.GetState(index).IsConnected)
                {
                    SignedInGamer.SignOut(index);
                }
            }

            base.Update(gameTime);
        }
    }
}
