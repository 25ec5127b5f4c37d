using System;
using Microsoft.Xna.Framework.Graphics;

namespace Neon_Paddles.Backgrounds
{
    /// <summary>
    /// Base for 3D backgrounds; Update and Draw do nothing unless a subclass overrides them.
    /// </summary>
    public class Background3D
    {
        protected internal Background3DType _type;
        public Background3DType Type
        {
            get { return _type; }
        }

        public enum Background3DType
        {
            None,
            StarshipCorridor,
            TurboSphere
        }

        public virtual void Update()
        {

        }

        public virtual void Draw(GraphicsDevice device)
        {

        }

        //this function basically replaces all the textures with a custom effect, this way
        //one can define all the custom settings of an technique once and use it for all
        //models instead of rewriting the settings for each model
        protected static void RemapModel(Model model, Effect effect)
        {
            // Every mesh part shares the one effect instance, so setting a parameter once affects
            // all of them.
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = effect;
                }
            }
        }
        //because we already replaced everything with a custom effect, this is just the necessary procedure
        //to actually draw a model, it will be the same for all the models
        protected void DrawModel(Model model)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                //we draw the model by drawing all of its parts depending on the effect setup done for each one
                foreach (Effect currentEffect in mesh.Effects)
                {
                    mesh.Draw();
                }
            }
        }

    }
}
