using System.Runtime.InteropServices;
using Geoglyph.Framework.Path;
using Geoglyph.Notification;
using UnityEngine;
using UnityEngine.Networking;

namespace Geoglyph.Game
{
    /// <summary>
    /// Handles the Death Animation
    /// </summary>
	public class EmaHandler : NetworkBehaviour
	{
		/// <summary>
		/// Both particle systems go on the "Emas" sorting layer at order 5 in Awake, before any
		/// frame is drawn.
		/// </summary>
		[Header("Particle Prefabs")]
		public GameObject imploParticleSystem;
		public GameObject mainParticleSystem;
		[SyncVar(hook = "OnDeathAnimationStarted")]
		private bool deathAnimationStarted = false;
		[Header("Settings")]
		public float deathAnimationTimer = 1.0f;
		/// <summary>
		/// This is the fraction of the path covered per second. Setup turns a percentage into this
		/// value: speed 5 gives 0.05, so the end is reached after about 20 seconds.
		/// </summary>
		public float emaSpeed = 0.05f;
		[SyncVar]
		private float _pathProgress = 0.0f;
		private bool pathEndReached = false;

	   // other scripts cannot set the path progress manually  
		public float PathProgress { get { return _pathProgress; } }

		private Path _path;

		void Awake()
		{
			mainParticleSystem.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Emas";
			mainParticleSystem.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = 5;
			imploParticleSystem.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Emas";
			imploParticleSystem.GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = 5;
		}

        /// <summary>
        /// Sets the EMA Path and the Speed
        /// </summary>
        public void Setup(Path path, float speed)
		{
			// recieve the path
			_path = path;
			// set the mulitplier, including percentage
			emaSpeed = speed / 100.0f;
		}

		/// <summary>
		/// Triggers the DeathAnimation
		/// </summary>
		[Server]
		public void StartDeathAnimation()
		{
			if (!NetworkServer.active) {
				Debug.LogWarning("[Server] function 'System.Void Geoglyph.Game.EmaHandler::StartDeathAnimation()' called on client");
				return;
			}
			NetworkdeathAnimationStarted = true;
			// default animation timer
			deathAnimationTimer = 1.0f;
		}

		/// <summary>
		/// Called by the Path end trigger
		/// </summary>
		[Server]
		void EmaReachedBase()
		{
			if (!NetworkServer.active) {
				Debug.LogWarning("[Server] function 'System.Void Geoglyph.Game.EmaHandler::EmaReachedBase()' called on client");
				return;
			}
			// EmaReachedBase runs one second after the end is reached, so the enemy may already be
			// dying by then. In that case the base is not damaged.
			if (deathAnimationStarted)
				return;
			// trigger game manager to damage player
			GameManager.Instance.EmaReachedBase();
            NotificationSystem.Send(NotificationSystem.Type.EmaReachedDrain);
            // start animation
            StartDeathAnimation();
		}

		[Client]
		private void OnDeathAnimationStarted(bool newAnimationStarted)
		{
			if (!NetworkClient.active) {
				Debug.LogWarning("[Client] function 'System.Void Geoglyph.Game.EmaHandler::OnDeathAnimationStarted(System.Boolean)' called on server");
				return;
			}
			Debug.Log("[Client] Enemy death animation started...");
			// update
			NetworkdeathAnimationStarted = newAnimationStarted;
			// display particle animations
			if (deathAnimationStarted)
			{
				// The main effect is swapped for the implosion effect only when the flag is true.
				// A false value leaves the particles unchanged.
				mainParticleSystem.GetComponent<ParticleSystem>().Stop();
				imploParticleSystem.GetComponent<ParticleSystem>().Play();
			}
		}

        /// <summary>
        /// do not finish if we are dying
        /// </summary>
        /// <returns></returns>
        public bool IsDying()
        {
            return deathAnimationStarted;
        }

		// Update is called once per frame
		[ServerCallback]
		void Update()
		{
			if (!NetworkServer.active)
				return;

			// see if the enemy is dead
			if (deathAnimationStarted)
			{
				// The timer starts at 1.0 from StartDeathAnimation, so the object is destroyed
				// about one second after death starts.
				deathAnimationTimer -= Time.deltaTime;
				// see if the animation has been completed
				if (deathAnimationTimer <= 0)
				{
					NetworkdeathAnimationStarted = false;
					NetworkServer.Destroy(this.gameObject);
					return;
				}
			}

			// Nothing moves until Setup has supplied a path, but the death timer above still runs
			// without one.
			if (_path != null)
			{
				// move the enemy and see if we reached our base
				if (!pathEndReached && !deathAnimationStarted)
				{
					// update progress
					Network_pathProgress += (emaSpeed * Time.deltaTime);
					// Capping at 1 and setting pathEndReached makes sure EmaReachedBase is
					// scheduled once only.
					if (_pathProgress > 1)
					{
						// cap path progress
						Network_pathProgress = 1;
						pathEndReached = true;
						// do not call EmaReachedBase directly for network reasons
						Invoke("EmaReachedBase", 1.0f);
					}
					this.transform.position = _path.GetPoint(_pathProgress);
				}
			}
		}
		private void UNetVersion()
		{
		}

		public bool NetworkdeathAnimationStarted
		{
			get
			{
				return deathAnimationStarted;
			}
			[param: In]
			set
			{
				// On a host the hook is called here directly. The guard is needed because the hook
				// assigns through this same property, which would otherwise call itself again.
				if (NetworkServer.localClientActive && !base.syncVarHookGuard)
				{
					base.syncVarHookGuard = true;
					this.OnDeathAnimationStarted(value);
					base.syncVarHookGuard = false;
				}
				// Dirty bit 1 must match the bit tested in OnSerialize and OnDeserialize.
				base.SetSyncVar<bool>(value, ref deathAnimationStarted, 1u);
			}
		}

		public float Network_pathProgress
		{
			get
			{
				return _pathProgress;
			}
			[param: In]
			set
			{
				// Dirty bit 2 marks path progress in the serializer and deserializer.
				base.SetSyncVar<float>(value, ref _pathProgress, 2u);
			}
		}

        /// <summary>
        /// Serializes the synced variables
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // The full state is written in a fixed order, flag then progress. OnDeserialize reads
            // it back in the same order when initialState is true.
            if (forceAll)
            {
                writer.Write(deathAnimationStarted);
                writer.Write(_pathProgress);
                return true;
            }

            bool wroteDirtyBits = false;
            // The dirty mask is written once, ahead of the first changed value, because the reader
            // reads the mask before any value.
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.Write(deathAnimationStarted);
            }
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.Write(_pathProgress);
            }
            // With nothing dirty, the mask is still written so the reader can consume it, and
            // false is returned.
            if (!wroteDirtyBits)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return wroteDirtyBits;
        }

        /// <summary>
        /// Deserializes the synced variables
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                deathAnimationStarted = reader.ReadBoolean();
                _pathProgress = reader.ReadSingle();
                return;
            }
            uint dirtyBits = reader.ReadPackedUInt32();
            if ((dirtyBits & 1u) != 0u)
            {
                // The value goes through the hook so that clients also switch the particle
                // effects.
                OnDeathAnimationStarted(reader.ReadBoolean());
            }
            if ((dirtyBits & 2u) != 0u)
            {
                _pathProgress = reader.ReadSingle();
            }

        }

    }
}
