/*
 * Event data that carries one read-only bool, fixed when the args are created.
 */
using System;

namespace PlantRecorder
{
	public class AllPlantsEnabledEventArgs : EventArgs
	{
		public AllPlantsEnabledEventArgs ( bool enabled)
		{
			_enableAll = enabled;
		}

		public bool Enabled
		{
			get { return _enableAll; }
		}
		private bool _enableAll;
	}
}
