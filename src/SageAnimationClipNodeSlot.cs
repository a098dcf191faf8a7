/*
 * A graph node slot that drives one Unity AnimationState, found by the slot's name on the
 * library's animation target. Each update it multiplies the owning blend graph's weight by an
 * optional weight input port. Its speed comes from the base-to-max range and an optional speed
 * input port, times the library's global speed. It sends weight and speed to the state only when
 * they differ from the last values sent. The state is enabled when the graph starts playing and
 * reset and disabled when it stops; normalized time goes to the first output, and optional
 * movement and rotation to the library's accumulators.
 */
using UnityEngine;

namespace SageInternal
{
	public class SageAnimationClipNodeSlot : SageBaseNodeSlot
	{
		/// <summary>
		/// EnsureAllPortsCreated makes the weight input first and the speed input second, so these
		/// indexes match that order; output 0 receives the normalized time.
		/// </summary>
		private const int mc_nWeightInputPortIndex = 0;
		private const int mc_nSpeedInputPortIndex = 1;
		private const int mc_nTimeOutputPortIndex = 0;

		/// <summary>
		/// Last value received on the weight port; it is read only while that port has a link.
		/// </summary>
		private float m_fInputWeight;
		private float m_fInputSpeed;
		/// <summary>
		/// The last weight and speed passed to SetAnimState, which lets Update skip writes that
		/// would change nothing.
		/// </summary>
		private float m_fPreviousFinalWeight;
		private float m_fPreviousFinalSpeed;
		/// <summary>
		/// Whether this slot itself enabled the state; EnableAnimState compares it with the state's
		/// own flag to spot a second user of the same state.
		/// </summary>
		private bool m_bEnabled;
		private bool m_bApplyMovement = false;
		private string m_szName = "Default";
		private float m_fBaseSpeed = 1.0f;
		private float m_fMaxSpeed = 2.0f;
		private Vector3 m_oMovementAmount = Vector3.zero;
		private Vector3 m_oRotationAmount = Vector3.zero;

		private AnimationClip m_oAnimClip;
		private AnimationState m_oAnimState;

		public SageAnimationClipNodeSlot()
		{
		}

		public static void Register()
		{
			SageFactory.RegisterNodeSlotType( SageNodeSlotType.AnimationClip, new SageNodeSlotDefinition( Create ) );
		}

		private static SageAnimationClipNodeSlot Create( SageNodeSlotConfig nodeConfig )
		{
			return new SageAnimationClipNodeSlot();
		}

		public bool ApplyMovement
		{
			get { return m_bApplyMovement; }
			set { m_bApplyMovement = value; }
		}

		public Vector3 MovementAmount
		{
			get { return m_oMovementAmount; }
			set { m_oMovementAmount = value; }
		}

		public Vector3 RotationAmount
		{
			get { return m_oRotationAmount; }
			set { m_oRotationAmount = value; }
		}

		public ISageBlendGraph BlendGraph
		{
			// Null when there is no graph or the graph is not a blend graph.
			get { return Graph == null || !(Graph is ISageBlendGraph) ? null : Graph as ISageBlendGraph; }
		}

		public float BaseSpeed
		{
			get { return m_fBaseSpeed; }
			set { m_fBaseSpeed = value; }
		}

		public float MaxSpeed
		{
			get { return m_fMaxSpeed; }
			set { m_fMaxSpeed = value; }
		}

		public float FinalSpeed
		{
			get
			{
				float fSpeed = LocalSpeed;

				// Example: local speed 1.5 with a global speed of 2 gives 3.
				if (Library != null) fSpeed *= Library.GlobalSpeed;

				return fSpeed;
			}
		}

		public float InputWeight
		{
			get
			{
				// Falls back to 1 when the port is missing or unlinked, so an unconnected slot
				// plays at the blend graph's full weight.
				if (Inputs.Count > 0 && Inputs[ mc_nWeightInputPortIndex ].Links.Count > 0)
					return m_fInputWeight;
				else
					return 1.0f;
			}
		}

		public float LocalSpeed
		{
			get
			{
				// Mathf.Lerp clamps the input to 0..1, so with base 1 and max 2 an input of 0.25
				// gives 1.25 and an input of 3 gives 2.
				if (Inputs.Count > 1 && Inputs[ mc_nSpeedInputPortIndex ].Links.Count > 0)
					return Mathf.Lerp( BaseSpeed, MaxSpeed, m_fInputSpeed );
				else
					return BaseSpeed;
			}
		}

		public float InputSpeed
		{
			get
			{
				return m_fInputSpeed;
			}
		}

		public WrapMode WrapMode
		{
			get
			{
				ISageBlendGraph oBlendGraph = BlendGraph;
				if (oBlendGraph != null)
				{
					ISageBlendGraph oTopParentBlendGraph = oBlendGraph.TopParentBlendGraph;
					// The top-most parent blend graph's wrap mode wins; with no blend graph the
					// slot loops.
					return oTopParentBlendGraph != null ? oTopParentBlendGraph.WrapMode : oBlendGraph.WrapMode;
				}

				return WrapMode.Loop;
			}
		}

		public string Name
		{
			get { return m_szName; }
			set
			{
				// Assigning the current name does nothing. Otherwise the old state is reset and
				// disabled, and its mixing transforms are removed while m_oAnimState still refers
				// to it. The cache is then cleared under the old name, rebuilt under the new one,
				// and the new state is enabled and configured.
				if (value != m_szName)
				{
					SetAnimState( 0.0f, 1.0f, 0, AnimationBlendMode.Blend, WrapMode.Default, false );
					DisableAnimState();

					if (BlendGraph != null && BlendGraph.ParentStateGraph != null)
						BlendGraph.ParentStateGraph.RemoveMixingTransforms( m_oAnimState );

					ClearCache();
					m_szName = value;
					InitCache();

					EnableAnimState();
					SetAnimState( 0.0f, FinalSpeed, (BlendGraph != null && BlendGraph.TopParentStateGraph != null) ? BlendGraph.TopParentStateGraph.Layer : 0, (BlendGraph != null && BlendGraph.TopParentStateGraph != null) ? BlendGraph.TopParentStateGraph.BlendMode : AnimationBlendMode.Blend, WrapMode, false );

					// A negative speed starts at normalized time 1 so the clip plays backwards
					// from its end.
					if (LocalSpeed < 0.0f)
						SetAnimTime( 1.0f );
					else
						SetAnimTime( 0.0f );

					if (BlendGraph != null && BlendGraph.ParentStateGraph != null)
						BlendGraph.ParentStateGraph.AddMixingTransforms( m_oAnimState );
				}
			}
		}

		public AnimationState AnimState
		{
			get { return m_oAnimState; }
		}

		public AnimationClip AnimClip
		{
			get { return m_oAnimClip; }
		}

		public override SageNodeSlotType NodeSlotType
		{
			get { return SageNodeSlotType.AnimationClip; }
		}

		public override void OnInputValueChanged( ISageNodePort source, int portIndex, object value )
		{
			// Only floats coming from output ports are stored, and the value must be a boxed float
			// for the cast to succeed.
			if (source.VariableType == SageVariableType.Float && source.PortDirection == SageNodePortDirection.Output && portIndex == mc_nWeightInputPortIndex)
				m_fInputWeight = (float)value;
			else if (source.VariableType == SageVariableType.Float && source.PortDirection == SageNodePortDirection.Output && portIndex == mc_nSpeedInputPortIndex)
				m_fInputSpeed = (float)value;
		}

		public override void Init()
		{
			base.Init();
		}

		public override void PostInit()
		{
			base.PostInit();

			InitCache();

			// When the graph is already running, the freshly cached state is enabled and set up at
			// once instead of waiting for a status change.
			if (Graph.Status != SageStatus.Stopped)
			{
				EnableAnimState();
				SetAnimState( 0.0f, FinalSpeed, BlendGraph.TopParentStateGraph.Layer, BlendGraph.TopParentStateGraph.BlendMode, WrapMode, false );
			}
		}

		public void ClearCache()
		{
			// Unregisters the state from the library's used-animation list (virtual graphs never
			// register), then drops both references.
			if (Library != null && Graph != null && !Graph.VirtualGraph && m_oAnimState != null)
				(Library as SageBaseLibrary).RemoveUsedAnimation( m_oAnimState, this );

			m_oAnimClip = null;
			m_oAnimState = null;
		}

		public void InitCache()
		{
			if (Library != null && Library.AnimTarget != null)
			{
				// The state is fetched only when the clip exists; after ClearCache an unknown name
				// therefore leaves it null.
				m_oAnimClip = Library.AnimTarget.GetClip( m_szName );

				if (m_oAnimClip != null)
					m_oAnimState = Library.AnimTarget[ m_szName ];

				if (Graph != null && !Graph.VirtualGraph && m_oAnimState != null)
					(Library as SageBaseLibrary).AddUsedAnimation( m_oAnimState, this );
			}
		}

		public override void EnsureAllPortsCreated()
		{
			base.EnsureAllPortsCreated();

			// The two checks run in sequence, so zero inputs become two and one input becomes two.
			if (Inputs.Count == 0)
				SageFactory.CreateNodePort( this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Input );
			if (Inputs.Count == 1)
				SageFactory.CreateNodePort( this, SageNodePortType.Base, SageVariableType.Float, SageNodePortDirection.Input );
		}

		public override void OnGraphStatusChanged( SageStatus oldStatus, SageStatus newStatus )
		{
			base.OnGraphStatusChanged( oldStatus, newStatus );

			if (newStatus == SageStatus.Playing)
			{
				EnableAnimState();
				SetAnimState( 0.0f, FinalSpeed, BlendGraph.TopParentStateGraph.Layer, BlendGraph.TopParentStateGraph.BlendMode, WrapMode, true );

				if (LocalSpeed < 0.0f)
					SetAnimTime( 1.0f );
				else
					SetAnimTime( 0.0f );

				// A clip loaded from a config got its name before its graph had a parent state
				// graph, so it takes the state graph's mixing transforms here.
				if (BlendGraph.ParentStateGraph != null)
					BlendGraph.ParentStateGraph.AddMixingTransforms( m_oAnimState );
			}
			else if (newStatus == SageStatus.Stopped)
			{
				// Stopping sends weight 0 and speed 1 first; DisableAnimState then also zeroes
				// weight and time.
				SetAnimState( 0.0f, 1.0f, BlendGraph.TopParentStateGraph.Layer, BlendGraph.TopParentStateGraph.BlendMode, WrapMode, true );
				DisableAnimState();
			}
		}

		public override bool IsActive()
		{
			// A running clip keeps the slot active even when the base class would report it
			// inactive.
			if (IsAnimPlaying())
				return true;

			return base.IsActive();
		}

		public override void Update( float deltaTime )
		{
			base.Update( deltaTime );

			ISageBlendGraph oBlendGraph = BlendGraph;
			if (oBlendGraph != null)
			{
				ISageStateGraph oStateGraph = oBlendGraph.TopParentStateGraph;

				// Example: blend graph weight 0.5 and input weight 0.8 give 0.4.
				float fFinalWeight = oBlendGraph.FinalWeight * InputWeight;
				float fFinalSpeed = FinalSpeed;

				ISageBlendGraph oBlendToSyncGraph = BlendGraph;
				if (oBlendToSyncGraph.TopParentBlendGraph != null)
					oBlendToSyncGraph = oBlendToSyncGraph.TopParentBlendGraph;

				// Syncing replaces the speed with clip length times the sync normalized speed,
				// keeping only its sign. For example, a 2-second clip at sync speed 0.5 runs at
				// 1.0, or -1.0 if the original speed was negative.
				if (oBlendToSyncGraph.SyncAnims && oBlendToSyncGraph.SyncNormalizedSpeed > 0.0f)
				{
					bool bReversed = (fFinalSpeed < 0.0f);

					fFinalSpeed = GetMaxTime() * oBlendToSyncGraph.SyncNormalizedSpeed;

					if (bReversed)
					{
						fFinalSpeed *= -1.0f;

						// In edit-mode debugging the time is set straight from the shared sync
						// time, mirrored as 1 - t when reversed.
						if (Application.isPlaying == false && SageFactory.LibraryDebugActive && oBlendToSyncGraph.SyncNormalizedTime >= 0.0f)
							SetAnimTime( 1.0f - oBlendToSyncGraph.SyncNormalizedTime );
					}
					else
					{
						if (Application.isPlaying == false && SageFactory.LibraryDebugActive && oBlendToSyncGraph.SyncNormalizedTime >= 0.0f)
							SetAnimTime( oBlendToSyncGraph.SyncNormalizedTime );
					}
				}

				// SetAnimState records what it sends, so unchanged values cost nothing on later
				// frames.
				if (fFinalWeight != m_fPreviousFinalWeight || fFinalSpeed != m_fPreviousFinalSpeed)
					SetAnimState( fFinalWeight, fFinalSpeed, oStateGraph.Layer, oStateGraph.BlendMode, WrapMode, true );

				if (Application.isPlaying == false && SageFactory.LibraryDebugActive)
					if (m_oAnimClip != null && m_oAnimState != null)
					{
						// Edit-mode preview advances the state by deltaTime times speed and
						// samples the clip onto the target object.
						m_oAnimState.time += deltaTime * fFinalSpeed;

						// Holds the preview on the last frame instead of running past the end.
						if (WrapMode == WrapMode.ClampForever && m_oAnimState.normalizedTime > 1.0f)
							m_oAnimState.normalizedTime = 1.0f;

						Library.AnimTarget.gameObject.SampleAnimation( m_oAnimClip, m_oAnimState.time );
					}

				if (Outputs.Count > 0)
					Outputs[ mc_nTimeOutputPortIndex ].Value = GetAnimTime();

				// Movement uses the absolute speed, so reverse playback moves the same way.
				// Example: amount (0,0,2), speed 1.5, StatusPerc 1, input weight 0.5 and deltaTime
				// 0.1 add (0,0,0.15).
				if (m_bApplyMovement && fFinalWeight > 0.0f && Mathf.Abs( fFinalSpeed ) > 0.0f && Application.isPlaying && m_oMovementAmount.sqrMagnitude > 0.0f)
				{
					Vector3 oMovement = m_oMovementAmount * Mathf.Abs( fFinalSpeed ) * oBlendGraph.StatusPerc * InputWeight * deltaTime;
					Library.MovementAccumulator += oMovement;
				}

				if (m_bApplyMovement && fFinalWeight > 0.0f && Mathf.Abs( fFinalSpeed ) > 0.0f && Application.isPlaying && m_oRotationAmount.sqrMagnitude > 0.0f)
				{
					Vector3 oRotation = m_oRotationAmount * Mathf.Abs( fFinalSpeed ) * oBlendGraph.StatusPerc * InputWeight * deltaTime;
					Library.RotationAccumulator += oRotation;
				}
			}
		}

		private void EnableAnimState()
		{
			if (m_oAnimState != null)
			{
				// The state is already enabled but this slot did not enable it, so another user
				// holds it.
				if (m_oAnimState.enabled && m_bEnabled == false)
					Debug.LogError( "[Sage] Anim State \"" + m_oAnimState.name + "\" is already active!  This could indicate that an animation is being used multiple times simultaneously, which will produce undesired results." );

				m_bEnabled = true;
				m_oAnimState.enabled = true;
			}
		}

		private void DisableAnimState()
		{
			if (m_oAnimState != null)
			{
				m_bEnabled = false;

				m_oAnimState.enabled = false;
				// Zeroing weight and time makes a later enable start cleanly from the beginning.
				m_oAnimState.weight = 0.0f;
				m_oAnimState.time = 0.0f;
			}
		}

		private void SetAnimState( float fWeight, float fSpeed, int nLayer, AnimationBlendMode eBlendMode, WrapMode eWrapMode, bool bDisplayError )
		{
			if (m_oAnimState != null)
			{
				// A NaN weight is sent as 0.
				if (float.IsNaN( fWeight ))
					fWeight = 0.0f;

				m_oAnimState.blendMode = eBlendMode;

				// Default, Once and Clamp all become ClampForever on the state, so it holds the
				// final frame. IsAnimPlaying still reads the slot's own wrap mode to detect the
				// end.
				if (eWrapMode == WrapMode.Default || eWrapMode == WrapMode.Once || eWrapMode == WrapMode.Clamp)
					m_oAnimState.wrapMode = WrapMode.ClampForever;
				else
					m_oAnimState.wrapMode = eWrapMode;

				m_oAnimState.weight = fWeight;
				m_oAnimState.speed = fSpeed;
				m_oAnimState.layer = nLayer;

				// Only states this slot enabled are touched; they stay disabled while the library
				// is suspended with a global weight of 0.
				if (m_bEnabled)
					m_oAnimState.enabled = (Library.IsSuspended == false || Library.GlobalWeight != 0.0f);
			}
			else if (bDisplayError)
			{
				if (Library == null || Library.AnimTarget == null)
					Debug.LogError( "[Sage] Trying to set an anim clip weight when the anim target doesn't exist, \"" + m_szName + "\"!" );
				else
					Debug.LogError( "[Sage] Trying to set an anim clip weight on an anim clip that doesn't exist, \"" + m_szName + "\"!" );
			}

			// Recorded even with no state, so Update does not retry the same values each frame.
			m_fPreviousFinalWeight = fWeight;
			m_fPreviousFinalSpeed = fSpeed;
		}

		private void SetAnimTime( float fNormalizedTime )
		{
			if (m_oAnimState != null)
				m_oAnimState.normalizedTime = fNormalizedTime;
		}

		private float GetAnimTime()
		{
			if (m_oAnimState != null && m_bEnabled)
				return m_oAnimState.normalizedTime;
			else
				return 0.0f;
		}

		private bool IsAnimPlaying()
		{
			if (m_oAnimState != null && m_bEnabled)
			{
				switch (WrapMode)
				{
					case WrapMode.Default:
					case WrapMode.Once:
						// A one-shot clip counts as playing until normalized time reaches the end
						// in its playback direction: 1 going forwards, 0 going backwards.
						if (LocalSpeed < 0.0f)
							return (m_oAnimState.normalizedTime > 0.0f);
						else
							return (m_oAnimState.normalizedTime < 1.0f);

					case WrapMode.Loop:
					case WrapMode.PingPong:
					case WrapMode.ClampForever:
						return true;

					// Any other wrap mode is reported as not playing.
					default:
						return false;
				}
			}
			else
				return false;
		}

		public float GetCurrentTime()
		{
			if (m_oAnimState != null && m_bEnabled)
				return m_oAnimState.time;
			else
				return 0.0f;
		}

		public float GetNormalizedTime()
		{
			if (m_oAnimState != null && m_bEnabled)
				return m_oAnimState.normalizedTime;
			else
				return 0.0f;
		}

		public float GetMaxTime()
		{
			if (m_oAnimState != null)
				return m_oAnimState.length;
			else
				return float.MaxValue;
		}

		public override void ReadFromConfig( SageNodeSlotConfig config )
		{
			base.ReadFromConfig( config );

			// Each key falls back to the current value. Setting Name runs the full swap in its
			// setter.
			Name = Config.Strings.Get( "Name", Name );
			BaseSpeed = Config.Floats.Get( "BaseSpeed", BaseSpeed );
			MaxSpeed = Config.Floats.Get( "MaxSpeed", MaxSpeed );
			ApplyMovement = Config.Bools.Get( "ApplyMovement", ApplyMovement );
			MovementAmount = Config.Vector3s.Get( "MovementAmount", MovementAmount );
			RotationAmount = Config.Vector3s.Get( "RotationAmount", RotationAmount );

			// The state is enabled right after loading, whatever the graph status.
			EnableAnimState();
		}

		public override SageNodeSlotConfig WriteToConfig()
		{
			Config.Strings.Set( "Name", Name );
			Config.Floats.Set( "BaseSpeed", BaseSpeed );
			Config.Floats.Set( "MaxSpeed", MaxSpeed );
			Config.Bools.Set( "ApplyMovement", ApplyMovement );
			Config.Vector3s.Set( "MovementAmount", MovementAmount );
			Config.Vector3s.Set( "RotationAmount", RotationAmount );

			// The fields are written into Config before the base class returns it.
			return base.WriteToConfig();
		}
	}
}
