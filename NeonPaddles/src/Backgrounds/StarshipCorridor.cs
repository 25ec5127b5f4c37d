/*
 * Renders a looping 3D corridor flythrough that the camera travels down along −Z, at a speed that
 * now and then eases toward a new random target. Update advances the speed, then the camera
 * position, then a sliding door offset. Draw rebuilds the view from cameraZ and draws two
 * door-ended segments one Depth apart, so jumping the camera back by Depth lands on an identical
 * view. Every model is passed with the one shared BasicEffect to RemapModel, and Draw sets World
 * and Texture on that effect before each DrawModel call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Neon_Paddles.Backgrounds
{
	public class StarshipCorridor : Background3D
	{
		/// <summary>
		/// Z spacing between the two drawn segments, and the amount cameraZ is wrapped by.
		/// </summary>
		private const float			Depth = 6.7f;
		/// <summary>
		/// Change in fSpeed per Update while easing toward fSpeedTarget.
		/// </summary>
		private const float			SpeedInc = 0.025f;

		/// <summary>
		/// Number of Update calls between chances of starting a speed change.
		/// </summary>
		private const int			AccelPeriod = 600;

		private Model				doorleft;

		private Model				doorJoint;

		private Model				roof;

		private Model				floor;

		private Model				floorDoorJoint;

		private Model				sidePanelLeft;

		private Model				sideJoint;

		private Texture2D			doorTex;

		private Texture2D			circuits;

		private Texture2D			sidePanelTex;

		private Texture2D			floorDoorJointTex;

		private BasicEffect			effect;

		private Matrix				gameWorldRotation;

		private float				RotationX;

		private float				RotationY;

		/// <summary>
		/// Sideways slide of the first segment's doors: it grows once the camera nears them and is
		/// reset to 0 when the camera wraps.
		/// </summary>
		private float				fOpenDoorLeft;

		private bool				bSpeedChange;

		private Vector3				Position = Vector3.Zero;

		private float				cameraZ = Depth;
		
		private Random				random = new Random();

		private int					iSpeedCount = AccelPeriod;

		private float				fSpeed = 1;

		/// <summary>
		/// Only read while bSpeedChange is true, and that flag is set only together with a new
		/// target, so this starting value is never used.
		/// </summary>
		private float				fSpeedTarget = 100;

		public StarshipCorridor(ContentManager content, GraphicsDevice device)
		{
			_type = Background3DType.StarshipCorridor;
			effect = new BasicEffect(device);

			float fieldOfView = MathHelper.ToRadians(45f);
			float nearClipPlane = 1f;
			float farClipPlane = 100f;

			// The aspect ratio is fixed at 16:9 whatever the back buffer size.
			effect.Projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, 16f/9f, nearClipPlane, farClipPlane);

			effect.LightingEnabled = true;
			
			effect.AmbientLightColor = new Vector3(0.4f, 0.4f, 0.4f);
			effect.DirectionalLight0.Enabled = true;
			effect.DirectionalLight0.Direction = new Vector3(-0.5f, -0.5f, -0.5f);
			effect.DirectionalLight0.DiffuseColor = new Vector3(0.4f, 0.4f, 0.4f);
			effect.DirectionalLight0.SpecularColor = new Vector3(0.5f, 0.5f, 0.5f);

			String modelpath = "Backgrounds/Starship corridor/Models/";
			
			String texpath = "Backgrounds/Starship corridor/Textures/";

			doorJoint = content.Load<Model>(modelpath + "door joint");
			RemapModel(doorJoint, effect);
			circuits = content.Load<Texture2D>(texpath + "starship circuits");

			sidePanelLeft = content.Load<Model>(modelpath + "sidepanel left");
			RemapModel(sidePanelLeft, effect);
			sidePanelTex = content.Load<Texture2D>(texpath + "starship sidepanel");
			
			sideJoint = content.Load<Model>(modelpath + "sidepanel joint left");
			RemapModel(sideJoint, effect);

			roof = content.Load<Model>(modelpath + "roof");
			RemapModel(roof, effect);

			floor = content.Load<Model>(modelpath + "floor");
			RemapModel(floor, effect);

			doorleft = content.Load<Model>(modelpath + "door left");
			RemapModel(doorleft, effect);
			doorTex = content.Load<Texture2D>(texpath + "door");

			floorDoorJoint = content.Load<Model>(modelpath + "floor door joint");
			RemapModel(floorDoorJoint, effect);
			floorDoorJointTex = content.Load<Texture2D>(texpath + "floor door joint");
		}

		public override void Update()
		{
			base.Update();
			
			// The countdown runs only while no change is in progress. Every AccelPeriod calls
			// there is a 50% chance to pick a target of 1, 2 or 3, since the upper bound of Next
			// is exclusive.
			if (!bSpeedChange)
			{
				iSpeedCount--;
				if (iSpeedCount <= 0)
				{
					iSpeedCount = AccelPeriod;
					if (random.Next(100) < 50)
					{
						bSpeedChange = true;
						fSpeedTarget = random.Next(1, 4);
					}	
				}	
			}

			// Accelerate or decellerate speed
			if (bSpeedChange)
			{
				// Steps toward the target and stops once it crosses it, so fSpeed can end slightly
				// past the target rather than on it. Easing from 1 to 3 takes about 80 calls.
				if (fSpeed < fSpeedTarget)
				{
					fSpeed += SpeedInc;
					if (fSpeed >= fSpeedTarget)
					{
						bSpeedChange = false;
					}
				}
				else if (fSpeed > fSpeedTarget)
				{
					fSpeed -= SpeedInc;
					if (fSpeed <= fSpeedTarget)
					{
						bSpeedChange = false;
					}
				}
				else
				{	// Shouldn't happen but...
					bSpeedChange = false;
				}
			}
			
			// At speed 1 the camera moves 0.01 per call, so one 6.7-unit segment takes about 670
			// calls.
			cameraZ -= 0.01f * fSpeed;

			// The doors start opening after the camera has moved 2 units into the segment, at half
			// the camera's rate.
			if (cameraZ < (Depth - 2f))
			{
				fOpenDoorLeft += 0.005f * fSpeed;
			}

			// Adding Depth instead of resetting keeps the overshoot, so the motion stays
			// continuous. The doors close again for the next pass.
			if (cameraZ <= 0)
			{
				cameraZ += Depth;
				fOpenDoorLeft = 0;
			}
		}

		public override void Draw(GraphicsDevice device)
		{
			base.Draw(device);

			effect.View = Matrix.CreateLookAt(new Vector3(0f, 0f, cameraZ), new Vector3(0f, 0f, -100f), Vector3.Up);

			// Built from RotationX and RotationY in degrees and applied before each model's
			// translation.
			gameWorldRotation = Matrix.CreateRotationX(MathHelper.ToRadians(RotationX)) * Matrix.CreateRotationY(MathHelper.ToRadians(RotationY));

			effect.TextureEnabled = true;

			for (int i = 0; i < 2; ++i)
			{
				if (i == 0)
				{
					Position.Z = 0;
				}
				else
				{
					Position.Z = -Depth;
				}

				// The second segment appears only once the first segment's doors have visibly
				// opened. Returning ends Draw because this is the last iteration.
				if ((i > 0) && (fOpenDoorLeft < 0.01f))
				{
					return;
				}

				// The three 2-unit panels are drawn at base Z +6, +4 and +2. The loop leaves Z at
				// the base, and the +2 after it puts the door at +2.
				Position.Z += 6f;

				device.RasterizerState = RasterizerState.CullCounterClockwise;
				// Each panel and its joint are drawn twice: as is, then mirrored for the other
				// wall. Scaling by −1 on both X and Z flips the winding twice, so the same cull
				// mode still applies.
				for (int j = 0; j < 3; ++j)
				{
					effect.World = gameWorldRotation * Matrix.CreateTranslation(Position);
					effect.Texture = sidePanelTex;
					DrawModel(sidePanelLeft);

					effect.Texture = circuits;
					DrawModel(sideJoint);

					effect.World = gameWorldRotation * Matrix.CreateScale(-1f, 1f, -1f) * Matrix.CreateTranslation(Position + new Vector3(0,0,2.6f));
					effect.Texture = sidePanelTex;
					DrawModel(sidePanelLeft);

					effect.Texture = circuits;
					DrawModel(sideJoint);

					effect.World = gameWorldRotation * Matrix.CreateTranslation(Position);
					DrawModel(roof);
					DrawModel(floor);

					Position.Z -= 2f;
				}

				Position.Z += 2f;
				effect.World = gameWorldRotation * Matrix.CreateTranslation(Position);
				DrawModel(doorJoint);

				// Only the first segment's left door slides, by −fOpenDoorLeft on X. The second
				// segment's doors stay shut.
				effect.World = gameWorldRotation * Matrix.CreateTranslation(Position - ((i == 0) ? new Vector3(fOpenDoorLeft, 0f, 0f) : Vector3.Zero));
				effect.Texture = doorTex;
				// The door model is drawn unmirrored here and mirrored with scale −1 on X below. A
				// single flip reverses the triangle winding, so the two copies use opposite cull
				// modes, and the mirrored one reuses the counter-clockwise state set before it.
				device.RasterizerState = RasterizerState.CullClockwise;
				DrawModel(doorleft);

				effect.World = gameWorldRotation * Matrix.CreateTranslation(Position);
				effect.Texture = floorDoorJointTex;
				device.RasterizerState = RasterizerState.CullCounterClockwise;
				DrawModel(floorDoorJoint);

				// The mirrored right door slides the opposite way, by +fOpenDoorLeft.
				effect.World = gameWorldRotation * Matrix.CreateScale(-1f, 1f, 1f) * Matrix.CreateTranslation(Position + ((i == 0) ? new Vector3(fOpenDoorLeft, 0f, 0f) : Vector3.Zero));
				effect.Texture = doorTex;
				DrawModel(doorleft);
			}
		}
	}
}
