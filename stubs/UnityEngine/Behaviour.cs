// Part of the stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				Engine.EnabledChanged(this);
			}
		}

		internal override bool IsEnabledFlag()
		{
			return m_enabled;
		}
	}
}
