namespace SageInternal
{
	/// <summary>
	/// Link from an output port to an input port, passing the output's values on to the input's
	/// slot.
	/// </summary>
	public class SageBaseNodeLink : ISageNodeLink
	{
		public SageBaseNodeLink(ISageNodePort source, ISageNodePort target)
		{
			m_oSource = source;
			m_oTarget = target;
		}

		public ISageEditorNodeLink Editor
		{
			get { return m_oEditor; }
			set { m_oEditor = value; }
		}

		public ISageNodePort Source
		{
			get { return m_oSource; }
		}

		public ISageNodePort Target
		{
			get { return m_oTarget; }
		}

		public ISageLibrary Library
		{
			get { return m_oSource.Library; }
		}

		public virtual void Init()
		{
		}

		// an output never set yet holds null, which is not passed on
		public virtual void SetValue(ISageNodePort source, object value)
		{
			if (value != null)
			{
				m_oTarget.Value = value;
				m_oTarget.Parent.OnInputValueChanged(m_oSource, m_oTarget.Parent.Inputs.IndexOf(m_oTarget), value);
			}
		}

		// state graph links may loop, so only float links ask their target
		public virtual bool IsActive()
		{
			return m_oSource.VariableType == SageVariableType.Float && m_oTarget.Parent.IsActive();
		}

		public virtual void OnGraphStatusChanged(SageStatus oldStatus, SageStatus newStatus)
		{
		}

		private ISageEditorNodeLink m_oEditor;
		private ISageNodePort m_oSource;
		private ISageNodePort m_oTarget;
	}
}
