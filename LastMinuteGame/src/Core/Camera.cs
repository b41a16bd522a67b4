/*
 * Holds view and projection matrices for the full screen or for one half of a split screen, and
 * makes the view follow a target entity. The constructor picks the viewport from the optional
 * player index and builds the projection once. Update then eases the view toward the target each
 * frame and moves the audio listener to CameraPosition.
 */
using LastMinuteGame.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace LastMinuteGame.Core
{
	public class Camera
	{
		public AudioListener Listener { get; private set; }

		private Vector3 currentTarget;
		private Vector3 currentPosition;

		public Vector3 CameraPosition { get; set; }
		public Vector3 CameraTarget { get; set; }
		public Entity TargetEntity { get; set; }

		public float Fov { get; set; }

		public Matrix View { get; set; }
		public Matrix Projection { get; set; }

		public Viewport Viewport { get; set; }

		public PlayerIndex? PlayerIndex { get; private set; }

		public Camera(Vector3 cameraPosition, Vector3 cameraTarget, float fov, int width, int height, PlayerIndex? playerIndex = null)
		{
			PlayerIndex = playerIndex;

			CameraPosition = cameraPosition;
			CameraTarget = cameraTarget;
			Fov = fov;

			View = Matrix.CreateLookAt(CameraPosition, CameraTarget, Vector3.Up);

			// The ratio is taken in floating point from the viewport's own size: 1280 by 720 gives
			// 1.78, and each split-screen half of it, 640 by 720, gives 0.89.
			float aspectRatio = (float)width / height;
			if (PlayerIndex != null)
			{
				aspectRatio = (float)(width / 2) / height;
				if(playerIndex.GetValueOrDefault() == Microsoft.Xna.Framework.PlayerIndex.One)
				{
					Viewport = new Viewport()
					{
						X = 0,
						Y = 0,
						Width = width / 2,
						Height = height,
						MinDepth = 0.0f,
						MaxDepth = 1.0f
					};
				}else
				{
					// The second viewport starts at the midpoint: for width 1280 it starts at X 640
					// and is 640 wide.
					Viewport = new Viewport()
					{
						X = width / 2,
						Y = 0,
						Width = width / 2,
						Height = height,
						MinDepth = 0.0f,
						MaxDepth = 1.0f
					};
				}
			}
			else
				Viewport = new Viewport()
				{
					X = 0,
					Y = 0,
					Width = width,
					Height = height,
					MinDepth = 0.0f,
					MaxDepth = 1.0f
				};

			Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(Fov), aspectRatio, 0.1f, 10000f);

			Listener = new AudioListener();
		}


		public void Update(GameTime gameTime)
		{
			//Center on target entity
			if (TargetEntity != null)
			{
				LookAtEntity();
			}

			Listener.Position = CameraPosition;
		}

		private void LookAtEntity()
		{
			// The camera sits 25 above the target and 20 (25 * 0.8) along +Z from it. An inactive
			// entity leaves the last target and position in place.
			float height = 25;
			if (TargetEntity.IsActive)
			{
				CameraTarget = TargetEntity.Transform.Position;
				CameraPosition = (CameraTarget + new Vector3(0, height, height * 0.8f));
			}

			// A zero vector counts as unset, so the first frame snaps to the target instead of
			// easing in from the origin.
			if (currentTarget == Vector3.Zero)
			{
				currentTarget = CameraTarget;
			}
			else
			{
				currentTarget = Vector3.Lerp(currentTarget, CameraTarget, 0.1f);
			}

			// Each frame covers 10% of the remaining gap, so the view trails the entity and
			// settles over several frames.
			currentPosition = Vector3.Lerp(currentPosition, CameraPosition, 0.1f);

			View = Matrix.CreateLookAt(currentPosition, currentTarget, Vector3.Up);
		}

		/// <summary>
		/// Returns true when any collider box or trigger box intersects the frustum built from View
		/// * Projection. An entity with no collider is never in view.
		/// </summary>
		public static bool InView(Matrix View, Matrix Projection, Entity entity)
		{
			bool result = false;
			BoundingFrustum frustum = new BoundingFrustum(View * Projection);
			if (entity.Collider != null)
			{
				foreach (MeshBox box in entity.Collider.BoundingBoxes)
				{
					if (frustum.Intersects(box.BoundingBox))
					{
						result = true;
						break;
					}
				}
				foreach (MeshBox box in entity.Collider.Triggers)
				{
					if (frustum.Intersects(box.BoundingBox))
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		public bool InView(Entity entity)
		{
			return InView(View, Projection, entity);
		}

		internal void SetUp(Effect effect)
		{
			SetUp(effect, CameraPosition);
		}

		public static void SetUp(Effect effect, Vector3 position)
		{
			effect.Parameters["CameraPosition"].SetValue(position);
		}
	}
}
