/*
 * Accepts TCP connections in a polling loop on a thread-pool thread and hands each accepted socket
 * to ClientConnect subscribers. Start begins listening and queues DoWork. Stop signals _eventWork,
 * waits for DoWork to confirm through _eventStopped, and then stops the listener. Handlers run on
 * the pool thread, one connection at a time, because the loop raises the event synchronously.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VPrintServer
{
		#region ConnectionListener
		
		public class ConnectionListener
		{	
		#region Методы ConnectionListener	

		public ConnectionListener(IPAddress addr, int port)
		{
			_tcplist = new TcpListener(addr, port);
			_eventWork = new ManualResetEvent(false);
			// Because this event starts signaled, Stop returns without waiting if Start was never
			// called.
			_eventStopped = new ManualResetEvent(true);
		}
		
		public event EventHandler<ClientConnectEventArgs> ClientConnect;
		
		public void Start()
		{
			_tcplist.Start();
			_eventWork.Reset();
			_eventStopped.Reset();
			ThreadPool.QueueUserWorkItem(DoWork);
		}
		
		public void Stop()
		{
			_eventWork.Set();
			// If DoWork has not confirmed within 5 seconds, the listener is stopped anyway.
			_eventStopped.WaitOne(5000, false);
			_tcplist.Stop();
		}
		#endregion
		#region Приватные методы ConnectionListener
		
		private void DoWork(object state)
		{
			// WaitOne returns false after each 100 ms timeout, so the loop keeps polling until
			// Stop sets the event. Checking Pending first keeps AcceptSocket from blocking, which
			// lets the loop notice the stop signal.
			while(_eventWork.WaitOne(100, false) != true)
			{
				if(_tcplist.Pending() == true)
				{
					OnClientConnect(new ClientConnectEventArgs(_tcplist.AcceptSocket()));
				}
			}
			_eventStopped.Set();
		}
		#endregion

		#region Методы вызывающие события ConnectionListener

		protected virtual void OnClientConnect(ClientConnectEventArgs e)
		{
			if (ClientConnect != null)
			{
				ClientConnect(this, e);
			}
		}
		#endregion
		#region Private поля ConnectionListener
		
		private TcpListener _tcplist;
		private ManualResetEvent _eventWork;
		private ManualResetEvent _eventStopped;
		#endregion
		}
		#endregion
}
