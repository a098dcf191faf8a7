/*
 * Defines the animation clip node: Register maps the AnimationClip node type to a factory method
 * that builds it, and Init gives each new node one AnimationClip slot after the base setup.
 */
using UnityEngine;

namespace SageInternal
{
	public class SageAnimationClipNode : SageBaseNode
	{	
		private static SageAnimationClipNode Create(SageNodeConfig nodeConfig)
		{
			return new SageAnimationClipNode();
		}
		public static void Register()
		{
			SageFactory.RegisterNodeType(SageNodeType.AnimationClip, new SageNodeDefinition(Create));
		}
		public override SageNodeType NodeType
		{
			get
			{
				return SageNodeType.AnimationClip;
			}
		}

		public SageAnimationClipNode()
		{
		}
		
		public override void Init()
		{
			base.Init();
			
			SageFactory.CreateNodeSlot(this, SageNodeSlotType.AnimationClip);
		}
	};}
