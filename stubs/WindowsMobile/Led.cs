// Stand-in for the OpenNETCF notification LED wrapper (GDIPlusLib.OpenNetCF.Led) over the Windows
// Mobile NLed API. LED 0 is the notification light and LED 1 the vibration motor. The desktop has
// neither: each LED keeps the state it is set to, so a caller can read it back.
using System;

namespace GDIPlusLib.OpenNetCF
{
	public class Led
	{
		public enum LedState
		{
			Off = 0,
			On = 1
		}

		#region Private Fields
		private readonly LedState[] m_States = new LedState[2];
		#endregion

		/// <summary>
		/// Number of LEDs: the notification light and the vibrator.
		/// </summary>
		public int Count
		{
			get { return m_States.Length; }
		}

		public void SetLedStatus(int index, LedState state)
		{
			if (index < 0 || index >= m_States.Length)
				throw new ArgumentOutOfRangeException("index");
			lock (m_States)
				m_States[index] = state;
		}

		public LedState GetLedStatus(int index)
		{
			if (index < 0 || index >= m_States.Length)
				throw new ArgumentOutOfRangeException("index");
			lock (m_States)
				return m_States[index];
		}
	}
}
