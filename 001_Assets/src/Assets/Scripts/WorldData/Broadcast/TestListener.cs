/*
 * Logs the runtime type name of each sender it receives, and when disposed removes itself from
 * every broadcaster in BroadcastRegister.
 */
using System;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Broadcast
{
	public class TestListener : IWorldListener, IDisposable
	{
		public void ReceiveEvent(object sender)
		{
			Debugging.Log("Message received: " + sender.GetType().Name);
		}

		public void Dispose()
		{
            BroadcastRegister.DeregisterListener(this);
		}
	}
}
