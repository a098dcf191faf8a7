/*
 * Keeps an ordered list of animation names for one slot and hands them out round-robin through
 * NextAnim. The list is saved and loaded as a count under "AnimCount" plus one string per index
 * under "Anim0", "Anim1" and so on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SageInternal
{
	/// <summary>
	/// The animation names of an anim list state, handed out one by one, in order, wrapping
	/// around.
	/// </summary>
	public class SageAnimListStateCollectionNodeSlot : SageBaseNodeSlot
	{
		private List<string> m_oAnims = new List<string>();
		private int m_nNextAnim;

		private static SageAnimListStateCollectionNodeSlot Create(SageNodeSlotConfig nodeConfig)
		{
			return new SageAnimListStateCollectionNodeSlot();
		}

		public static void Register()
		{
			SageFactory.RegisterNodeSlotType(SageNodeSlotType.AnimListStateCollection, new SageNodeSlotDefinition(Create));
		}

		public override SageNodeSlotType NodeSlotType { get { return SageNodeSlotType.AnimListStateCollection; } }

		public List<string> Anims
		{
			get { return m_oAnims; }
		}

		// the next animation name, or null when there is none
		public string NextAnim()
		{
			if (m_oAnims.Count == 0)
			{
				return null;
			}

			// The modulo on the read keeps the index inside the list if Anims has shrunk since the
			// last call. With three names the calls return the names at 0, 1, 2, 0, ...
			string szAnim = m_oAnims[m_nNextAnim % m_oAnims.Count];
			m_nNextAnim = (m_nNextAnim + 1) % m_oAnims.Count;
			return szAnim;
		}

		public override void ReadFromConfig(SageNodeSlotConfig config)
		{
			base.ReadFromConfig(config);

			// Clearing first means a second read replaces the list instead of appending to it.
			m_oAnims.Clear();
			int nCount = Config.Ints.Get("AnimCount", 0);
			for (int i = 0; i < nCount; i++)
			{
				m_oAnims.Add(Config.Strings.Get("Anim" + i, ""));
			}
		}

		public override SageNodeSlotConfig WriteToConfig()
		{
			// The keys go into Config before the base call builds the result, so the saved config
			// includes them.
			Config.Ints.Set("AnimCount", m_oAnims.Count);
			for (int i = 0; i < m_oAnims.Count; i++)
			{
				Config.Strings.Set("Anim" + i, m_oAnims[i]);
			}

			return base.WriteToConfig();
		}
	}
}
