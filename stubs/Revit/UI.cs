// Plain stand-in for the Revit UI API (Autodesk.Revit.UI, .Events and .Selection): the UI application
// and document over the stand-in application, selection, placement requests, the add-in's events, and
// ribbon and task dialogs that keep or print what they are given. No UI is shown. The host's part
// (activating a view, idling) is done through UIControlledApplication's stand-in methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
	public enum Result
	{
		Failed = -1,
		Succeeded = 0,
		Cancelled = 1,
	}

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public class ExternalCommandData
	{
		public ExternalCommandData(UIApplication application) { Application = application; }

		public UIApplication Application { get; }
	}

	public class UIApplication
	{
		public UIApplication(ApplicationServices.Application application) { Application = application; }

		public ApplicationServices.Application Application { get; }

		public UIDocument ActiveUIDocument => Application.ActiveDocument == null ? null : new UIDocument(Application.ActiveDocument);
	}

	public class UIDocument
	{
		public UIDocument(Document document) { Document = document; }

		public Document Document { get; }

		public Selection.Selection Selection => new Selection.Selection(Document);

		public void PostRequestForElementTypePlacement(ElementType elementType) => Document.PlacementRequests.Add(elementType);

		/// <summary>
		/// Stand-in: the types whose placement was requested, oldest first.
		/// </summary>
		public IList<ElementType> PostedPlacementRequests => Document.PlacementRequests;
	}

	public class UIControlledApplication
	{
		private readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>>();

		/// <summary>
		/// Stand-in: Revit creates this for each add-in it loads.
		/// </summary>
		public UIControlledApplication(ApplicationServices.Application application, AddInId activeAddInId)
		{
			ControlledApplication = application;
			ActiveAddInId = activeAddInId;
		}

		public ApplicationServices.Application ControlledApplication { get; }
		public AddInId ActiveAddInId { get; }

		public event EventHandler<IdlingEventArgs> Idling;
		public event EventHandler<ViewActivatedEventArgs> ViewActivated;

		public void CreateRibbonTab(string tabName)
		{
			if (_tabs.ContainsKey(tabName)) throw new ArgumentException($"The tab {tabName} already exists.", nameof(tabName));
			_tabs[tabName] = new List<RibbonPanel>();
		}

		public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
		{
			var panel = new RibbonPanel(panelName);
			_tabs[tabName].Add(panel);
			return panel;
		}

		public List<RibbonPanel> GetRibbonPanels(string tabName) => _tabs.TryGetValue(tabName, out var panels) ? panels.ToList() : throw new ArgumentException($"No tab {tabName}.", nameof(tabName));

		/// <summary>
		/// Stand-in for the host: makes the document's first view active and raises ViewActivated.
		/// </summary>
		public void ActivateView(Document document)
		{
			ControlledApplication.ActiveDocument = document;
			var view = new FilteredElementCollector(document).OfClass(typeof(View)).FirstElement() as View;
			ViewActivated?.Invoke(new UIApplication(ControlledApplication), new ViewActivatedEventArgs(view));
		}

		/// <summary>
		/// Stand-in for the host: raises Idling with the UI application as sender, as Revit does.
		/// </summary>
		public void RaiseIdling() => Idling?.Invoke(new UIApplication(ControlledApplication), new IdlingEventArgs());
	}

	public abstract class RibbonItemData
	{
		protected RibbonItemData(string name) { Name = name; }

		public string Name { get; }
	}

	public class PushButtonData : RibbonItemData
	{
		public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
		{
			Text = text;
			AssemblyName = assemblyName;
			ClassName = className;
		}

		public string Text { get; set; }
		public string AssemblyName { get; set; }
		public string ClassName { get; set; }
	}

	public abstract class RibbonItem
	{
		public string Name { get; internal set; }
		public string ToolTip { get; set; }
	}

	public class PushButton : RibbonItem
	{
		public string ClassName { get; internal set; }
		public string AssemblyName { get; internal set; }
		public ImageSource LargeImage { get; set; }
		public ImageSource ToolTipImage { get; set; }
	}

	public class RibbonPanel
	{
		internal RibbonPanel(string name) { Name = name; }

		public string Name { get; }

		/// <summary>
		/// Stand-in: the items added, in order.
		/// </summary>
		public IList<RibbonItem> Items { get; } = new List<RibbonItem>();

		public RibbonItem AddItem(RibbonItemData itemData)
		{
			var data = (PushButtonData)itemData;
			var button = new PushButton { Name = data.Name, ClassName = data.ClassName, AssemblyName = data.AssemblyName };
			Items.Add(button);
			return button;
		}
	}

	[Flags]
	public enum TaskDialogCommonButtons
	{
		None = 0,
		Ok = 1,
		Yes = 2,
		No = 4,
		Cancel = 8,
		Retry = 16,
		Close = 32,
	}

	public enum TaskDialogResult
	{
		None = 0,
		Ok = 1,
		Cancel = 2,
		Retry = 4,
		Yes = 6,
		No = 7,
		Close = 8,
	}

	/// <summary>
	/// Prints the dialog instead of showing it and answers Close.
	/// </summary>
	public class TaskDialog
	{
		public TaskDialog(string title) { Title = title; }

		public string Title { get; }
		public string MainInstruction { get; set; }
		public string MainContent { get; set; }
		public string ExpandedContent { get; set; }
		public TaskDialogCommonButtons CommonButtons { get; set; }

		public TaskDialogResult Show()
		{
			Console.WriteLine($"[{Title}] {MainInstruction}: {MainContent} {ExpandedContent}".TrimEnd());
			return TaskDialogResult.Close;
		}
	}
}

namespace Autodesk.Revit.UI.Events
{
	public class IdlingEventArgs : EventArgs
	{
	}

	public class ViewActivatedEventArgs : EventArgs
	{
		internal ViewActivatedEventArgs(View view) { CurrentActiveView = view; }

		public View CurrentActiveView { get; }
	}
}

namespace Autodesk.Revit.UI.Selection
{
	public class Selection
	{
		private readonly Document _document;

		internal Selection(Document document) { _document = document; }

		public ICollection<ElementId> GetElementIds() => _document.Selection.ToList();

		public void SetElementIds(ICollection<ElementId> elementIds) => _document.Selection = elementIds.ToList();
	}
}
