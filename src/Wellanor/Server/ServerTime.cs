/*
 * Keeps a wall-clock timer that ignores Unity's time scale: Init records the start moment, and
 * each Update, run from ServerManager's loop, sets realtimeSinceStartup to the seconds since then
 * and deltaTime to the gap since the previous Update.
 */
namespace Wellanor.Server
{
	using UnityEngine;
	using System;
	
	public sealed class ServerTime
	{
		public ServerTime()
		{
		}
		
		private static DateTime m_startupTime;
		private static double m_deltaTime;
		private static double m_realtimeSinceStartup;
		
		public static float deltaTime
		{
			get { return (float)m_deltaTime; }
		}
		public static float realtimeSinceStartup
		{
			get { return (float)m_realtimeSinceStartup; }
		}
		
		public static void Init()
		{
			m_startupTime = System.DateTime.Now;
			m_deltaTime = 0.0;
			m_realtimeSinceStartup = 0.0;
		}
		
		public static void Update()
		{
			double lastTime = m_realtimeSinceStartup;
			m_realtimeSinceStartup = (DateTime.Now - m_startupTime).TotalSeconds;
			// Readings of 1.00 s and then 1.01 s give a delta of 0.01 s.
			m_deltaTime = m_realtimeSinceStartup - lastTime;
		}
	}
}
