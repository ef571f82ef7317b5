using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using SelveNia.Services.Communications;
using SelveNia.Services.Communications.Implementation;
using VALVITRA.GlobalsForRevit;
using Xunit;

namespace VALVITRA.Tests.Services
{
	public class RevitAdapterTests
	{
		private class Wall : IRevitExportable
		{
			public Dictionary<string, string> ExportData() => new Dictionary<string, string> { ["Name"] = "W1" };
		}

		/// <summary>
		/// The add-in's side of the pipe: records what arrives and answers, or fails once when told to.
		/// </summary>
		private class FakeConnector : IRevitConnector
		{
			public readonly List<string> Received = new List<string>();
			/// <summary>
			/// Tests wait on this event, so a send that completes off the calling thread is still
			/// seen.
			/// </summary>
			public readonly ManualResetEventSlim Arrived = new ManualResetEventSlim();
			/// <summary>
			/// Only the next read throws, and the flag then resets itself.
			/// </summary>
			public bool FailNext;

			private void Check()
			{
				if (FailNext) { FailNext = false; throw new CommunicationException("pipe closed"); }
			}

			/// <summary>
			/// Sends never call Check, so only reads can be made to fail.
			/// </summary>
			public void DoCommand(RevitAction action, Dictionary<string, string> data) { Received.Add(action + ":" + data["Name"]); Arrived.Set(); }
			public string GetCommand(RevitAction action) { Check(); return "guid-" + action; }
			public List<ValvitraEle> GetMaterialsCommand(RevitAction action) { Check(); return new List<ValvitraEle> { new ValvitraEle { Name = "W1" } }; }
			public List<string> GetStringMaterialsCommand(RevitAction action) { Check(); return new List<string> { "W1" }; }
			public void SelectElementsInRevit(RevitAction action, ElementFromRevit element) { Received.Add(element.WallName); Arrived.Set(); }
			public void NotifyRevitCommand(RevitAction action, string connectionString) { Received.Add(connectionString); Arrived.Set(); }
			public void NotifyRevitStringMaterialsCommand(RevitAction action, string connectionString) { Received.Add(connectionString); Arrived.Set(); }
		}

		private class FakeFactory : IChannelFactory<IRevitConnector>
		{
			public readonly FakeConnector Connector = new FakeConnector();
			public readonly List<string> Addresses = new List<string>();

			/// <summary>
			/// Each channel creation is recorded, so the count shows how many channels the adapter
			/// opened.
			/// </summary>
			public IRevitConnector CreateChannel(EndpointAddress to) { Addresses.Add(to.Uri.ToString()); return Connector; }
			public IRevitConnector CreateChannel(EndpointAddress to, Uri via) => CreateChannel(to);
			public T GetProperty<T>() where T : class => null;
			public CommunicationState State => CommunicationState.Opened;
			public event EventHandler Closed { add { } remove { } }
			public event EventHandler Closing { add { } remove { } }
			public event EventHandler Faulted { add { } remove { } }
			public event EventHandler Opened { add { } remove { } }
			public event EventHandler Opening { add { } remove { } }
			public void Abort() { }
			public void Close() { }
			public void Close(TimeSpan timeout) { }
			public IAsyncResult BeginClose(AsyncCallback callback, object state) => throw new NotSupportedException();
			public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
			public void EndClose(IAsyncResult result) { }
			public void Open() { }
			public void Open(TimeSpan timeout) { }
			public IAsyncResult BeginOpen(AsyncCallback callback, object state) => throw new NotSupportedException();
			public IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
			public void EndOpen(IAsyncResult result) { }
		}

		[Fact]
		public void DoRevitActionSendsWhatTheExporterExportsToTheConnector()
		{
			var factory = new FakeFactory();
			var adapter = new RevitAdapter(factory);

			adapter.DoRevitAction(RevitAction.Save, new Wall(), new RevitDataExporter());

			Assert.True(factory.Connector.Arrived.Wait(5000));
			Assert.Equal("Save:W1", factory.Connector.Received[0]);
			// The adapter addresses the add-in over a local named pipe at this fixed endpoint.
			Assert.Equal("net.pipe://localhost/VALVITRARevitConnector", factory.Addresses[0]);
		}

		[Fact]
		public void ReadsReturnTheConnectorsAnswerAndAFailureGivesNullAndAFreshChannel()
		{
			var factory = new FakeFactory();
			var adapter = new RevitAdapter(factory);

			Assert.Equal("guid-GetSetProjectGUID", adapter.GetRevitData(RevitAction.GetSetProjectGUID));
			Assert.Equal("W1", adapter.GetRevitMaterialsData(RevitAction.GetVALVITRAMaterials)[0].Name);
			Assert.Equal(new List<string> { "W1" }, adapter.GetRevitStringMaterialsData(RevitAction.GetVALVITRAStringMaterials));
			// Three successful reads share a single channel.
			Assert.Single(factory.Addresses);

			factory.Connector.FailNext = true;
			// A CommunicationException is turned into a null result rather than thrown.
			Assert.Null(adapter.GetRevitData(RevitAction.GetSetProjectGUID));
			factory.Connector.FailNext = true;
			Assert.Null(adapter.GetRevitMaterialsData(RevitAction.GetVALVITRAMaterials));
			factory.Connector.FailNext = true;
			Assert.Null(adapter.GetRevitStringMaterialsData(RevitAction.GetVALVITRAStringMaterials));
			Assert.Equal("guid-GetSetProjectGUID", adapter.GetRevitData(RevitAction.GetSetProjectGUID));
			// One first channel plus one fresh channel after each of the three failures gives 4.
			// The read after the failures reuses the last one.
			Assert.Equal(4, factory.Addresses.Count);
		}

		[Fact]
		public void SelectAndNotifyReachTheConnector()
		{
			var factory = new FakeFactory();
			var adapter = new RevitAdapter(factory);

			adapter.SelectElementsInRevit(RevitAction.SelectElementsInRevit, new ElementFromRevit { WallName = "Wall A" });
			Assert.True(factory.Connector.Arrived.Wait(5000));
			// The event is reset so the next wait is satisfied only by the notify.
			factory.Connector.Arrived.Reset();
			adapter.NotifyRevitOfImportRequest(RevitAction.NotifyRevit, "Filename=products.db");
			Assert.True(factory.Connector.Arrived.Wait(5000));

			Assert.Equal(new List<string> { "Wall A", "Filename=products.db" }, factory.Connector.Received);
		}
	}
}
