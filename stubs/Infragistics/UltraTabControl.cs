// Stand-in for the Infragistics UltraTabControl, written from the forms' calls (frmConfig): it shows
// the selected tab's page filling the control. The styles are kept as properties; no tab strip is
// drawn, as with the Wizard style frmConfig sets, where the form picks the page itself.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabs;

namespace Infragistics.Win.UltraWinTabs
{
	/// <summary>
	/// How the tabs are laid out in the tab strip.
	/// </summary>
	public enum TabLayoutStyle
	{
		SingleRowSizeToFit
	}
}

namespace Infragistics.Win.UltraWinTabControl
{
	/// <summary>
	/// How the tab control is drawn; Wizard shows the pages without tabs.
	/// </summary>
	public enum UltraTabControlStyle
	{
		Wizard
	}

	/// <summary>
	/// Shows the page of the selected tab; the other pages are hidden.
	/// </summary>
	public class UltraTabControl : Control, ISupportInitialize
	{
		private readonly UltraTabsCollection tabs;
		private UltraTabSharedControlsPage sharedControlsPage;
		private UltraTab selectedTab;

		public UltraTabControl()
		{
			tabs = new UltraTabsCollection(this);
		}

		public UltraTabsCollection Tabs
		{
			get { return tabs; }
		}

		/// <summary>
		/// The page whose controls belong to every tab. It is kept hidden here: the stand-in does not
		/// carry its controls over to the selected page (frmConfig's is empty).
		/// </summary>
		public UltraTabSharedControlsPage SharedControlsPage
		{
			get { return sharedControlsPage; }
			set
			{
				sharedControlsPage = value;
				if (value != null)
					value.Visible = false;
			}
		}

		public DefaultableBoolean ShowPartialTabs { get; set; }

		public UltraTabControlStyle Style { get; set; }

		public TabLayoutStyle TabLayoutStyle { get; set; }

		/// <summary>
		/// Setting it shows that tab's page, filling the control, and hides the others.
		/// </summary>
		public UltraTab SelectedTab
		{
			get { return selectedTab; }
			set
			{
				selectedTab = value;
				foreach (UltraTab tab in tabs) {
					if (tab.TabPage == null)
						continue;
					tab.TabPage.Dock = DockStyle.Fill;
					tab.TabPage.Visible = tab == value;
				}
			}
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}

	/// <summary>
	/// The tabs of an UltraTabControl; the first tab added, or the one created as selected, is shown.
	/// </summary>
	public class UltraTabsCollection : Collection<UltraTab>
	{
		private readonly UltraTabControl owner;

		internal UltraTabsCollection(UltraTabControl owner)
		{
			this.owner = owner;
		}

		public void AddRange(UltraTab[] tabs)
		{
			foreach (UltraTab tab in tabs)
				Add(tab);
		}

		protected override void InsertItem(int index, UltraTab item)
		{
			base.InsertItem(index, item);
			if (owner.SelectedTab == null || item.Selected)
				owner.SelectedTab = item;
			else
				owner.SelectedTab = owner.SelectedTab; // hides the new tab's page
		}
	}

	/// <summary>
	/// One tab: its caption and the page it shows.
	/// </summary>
	public class UltraTab
	{
		private UltraTabPageControl tabPage;

		public UltraTab()
		{
		}

		/// <param name="selected">True for the tab shown when the tabs are added.</param>
		public UltraTab(bool selected)
		{
			Selected = selected;
		}

		internal bool Selected { get; private set; }

		public string Text { get; set; }

		/// <summary>
		/// Kept as set by the designer code; it only makes ApplyResources visit the tab.
		/// </summary>
		public string ForceApplyResources { get; set; }

		public UltraTabPageControl TabPage
		{
			get { return tabPage; }
			set
			{
				tabPage = value;
				if (value != null)
					value.Tab = this;
			}
		}
	}

	/// <summary>
	/// The page of one tab, holding that tab's controls.
	/// </summary>
	public class UltraTabPageControl : Panel
	{
		/// <summary>
		/// The tab that shows this page; set when the tab's TabPage is assigned.
		/// </summary>
		public UltraTab Tab { get; internal set; }
	}

	/// <summary>
	/// The page holding the controls shared by all tabs.
	/// </summary>
	public class UltraTabSharedControlsPage : Panel
	{
	}
}
