#region File Description
//-----------------------------------------------------------------------------
// Turbosphere.cs
//
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Neon_Paddles.Backgrounds
{
    /// <summary>
    /// Rotating textured sphere used as a 3D background.
    /// </summary>
    public class Turbosphere : Background3D
    {
        /// <summary>
        /// Fixed 16:9 ratio (1.7777 is about 16/9) used in both projections, whatever the device's
        /// actual viewport size.
        /// </summary>
        const float AspectRatio = 1.7777f;

        #region Fields
        
        /// <summary>
        /// The three models are drawn with one shared effect, each with its own texture set just
        /// before it is drawn.
        /// </summary>
        Model panels;
        Model joints;
        Model unions;
        Texture2D panelTex;
        Texture2D jointsTex;
        Texture2D unionsTex;
        BasicEffect effect;
        /// <summary>
        /// Rotation angles in degrees, grown by the increments on every Update and converted to
        /// radians only in Draw. They are never wrapped, which the rotation matrices tolerate.
        /// </summary>
        float RotationX;
        float RotationY;
        float RotXInc;
        float RotYInc;
        const float SpeedRotationX = 0.1f;
        const float SpeedRotationY = 0.05f;
        Vector3 Position = Vector3.Zero;
        Matrix gameWorldRotation;
        /// <summary>
        /// Field of view in degrees. It starts at 45 and bounces between 35 and 75 in steps of
        /// fPerspectiveInc.
        /// </summary>
        float Perspective = 45.0f;
        float fPerspectiveInc = 0.025f;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public Turbosphere(ContentManager content, GraphicsDevice device)
        {
            _type = Background3DType.TurboSphere;
            effect = new BasicEffect(device);

            // This 65 degree projection only holds until the first Draw, which rebuilds it from
            // Perspective. The near and far planes of 1 and 3 clip any geometry outside that
            // distance range from the camera.
            effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(65.0f), AspectRatio, 1.0f, 3.0f);

            effect.LightingEnabled = true;
            effect.AmbientLightColor = new Vector3(0.4f, 0.4f, 0.4f);

            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.Direction = new Vector3(0.0f, -0.5f, -0.75f);
            effect.DirectionalLight0.DiffuseColor = new Vector3(0.5f, 0.5f, 0.5f);
            effect.DirectionalLight0.SpecularColor = new Vector3(0.1f, 0.1f, 0.1f);

            string ModPath = @"Backgrounds/Turbosphere/Models/";
            string TexPath = @"Backgrounds/Turbosphere/Textures/";

            panels = content.Load<Model>(ModPath + "sphere");
            RemapModel(panels, effect);
            
            joints = content.Load<Model>(ModPath + "joints");
            RemapModel(joints, effect);

            unions = content.Load<Model>(ModPath + "unions");
            RemapModel(unions, effect);

            panelTex = content.Load<Texture2D>(TexPath + "Turbosphere_panel");
            jointsTex = content.Load<Texture2D>(TexPath + "Turbosphere_panel_sin cartel");
            unionsTex = content.Load<Texture2D>(TexPath + "Turbosphere_union");

            Random rnd = new Random();
            // Next(100) returns 0 to 99, so values 0 to 49 give a positive spin. Each axis
            // independently gets a 50 in 100 chance per direction.
            if (rnd.Next(100) < 50)
                RotXInc = SpeedRotationX;
            else
                RotXInc = -SpeedRotationX;

            if (rnd.Next(100) < 50)
                RotYInc = SpeedRotationY;
            else
                RotYInc = -SpeedRotationY;
        }      

        #endregion
        #region Update and Draw

        /// <summary>
        /// Actualiza la rotación y la perspectiva del fondo.
        /// </summary>
        public override void Update()
        {
       	    base.Update();

            RotationX += RotXInc;
            RotationY += RotYInc;
            Perspective += fPerspectiveInc;

            // The bound is checked after adding, so the value overshoots by at most one step
            // before reversing. From 45 rising by 0.025, it passes 75 after about 1200 updates,
            // then falls back toward 35.
            if (Perspective > 75.0f || Perspective < 35.0f)
            {
                fPerspectiveInc = -fPerspectiveInc;
            }

        }

        /// <summary>
        /// Pinta por pantalla la esfera del fondo.
        /// </summary>
        public override void Draw(GraphicsDevice device)
        {
            base.Draw(device);
                    
            //Actualizamos la proyección de las siguientes matrices según la perspectiva.
            effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(Perspective), AspectRatio, 1.0f, 3.0f);

            // This is a similar operation to gluLookAt().
            effect.View = Matrix.CreateLookAt(new Vector3(0, 0, 0),
                                        new Vector3(0, 0, -1), Vector3.Up);

            // The parameters to CreateRotationX and CreateRotationY are in radians.
            gameWorldRotation = Matrix.CreateRotationX(MathHelper.ToRadians(RotationX))
                              * Matrix.CreateRotationY(MathHelper.ToRadians(RotationY));
                    
            effect.TextureEnabled = true;
            // Rotation comes before translation, so the models spin about their own origin.
            // Position stays at zero in this class, so the translation changes nothing.
            effect.World = gameWorldRotation * Matrix.CreateTranslation(Position);

            // All three models share one effect, so the texture must be set right before each
            // DrawModel call. Otherwise each model would be drawn with the previous model's
            // texture.
            effect.Texture = panelTex;
            DrawModel(panels);

            effect.Texture = unionsTex;
            DrawModel(unions);

            effect.Texture = jointsTex;
            DrawModel(joints);            
        }
	    #endregion
        
    }
}
