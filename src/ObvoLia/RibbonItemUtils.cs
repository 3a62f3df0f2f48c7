using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using A = Autodesk.Revit.DB.Architecture;
using Autodesk.Windows;

#if !REVIT2024
using System.Windows.Media;
#endif

namespace ObvoLia
{
	public class RibbonItemUtils
	{
		public static PushButton AddPushButton(Autodesk.Revit.UI.RibbonPanel panel, Type type, string visibleName = "", object obj = null, string tooltip = "")
		{
			if (visibleName == "")
			{
				visibleName = SplitAtCapitals(type.Name);
			}
			PushButtonData data = new PushButtonData(Guid.NewGuid().ToString(), visibleName, type.Assembly.Location, type.FullName);
			PushButton pushBtn = panel.AddItem(data) as PushButton;
			pushBtn.ToolTip = tooltip;

			if(obj is System.Drawing.Bitmap bitmap)
			{
				pushBtn.LargeImage = ConvertToBitmapSource(bitmap);
			}
			else if(obj is System.Windows.Media.Imaging.BitmapSource bitmapSource)
			{
				pushBtn.LargeImage = bitmapSource;
			}
			return pushBtn;
		}

		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		private static BitmapSource ConvertToBitmapSource(System.Drawing.Bitmap bitmap)
		{
			IntPtr hBitmap = bitmap.GetHbitmap();
			try
			{
				return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
						IntPtr.Zero,
						System.Windows.Int32Rect.Empty,
						System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
			}
			finally
			{
				DeleteObject(hBitmap);
			}
		}

		public static PushButtonData AddPushButtonData(Type type, string visibleName = "", string tooltip = "", BitmapFrame image = null)
		{
			if (visibleName == "")
			{
				visibleName = SplitAtCapitals(type.Name);
			}
			PushButtonData data = new PushButtonData(Guid.NewGuid().ToString(), visibleName, type.Assembly.Location, type.FullName);
			data.ToolTip = tooltip;
			if (image != null)
			{
				data.Image = image;
			}

			return data;
		}

		private static string SplitAtCapitals(string content)
		{
			string result = "";
			string seperated = "";
			bool upper = false;
			for (int i = 0; i < content.Count(); i++)
			{
				if (upper)
				{
					seperated += content[i].ToString();
				}
				else
				{
					if (i >= 3 && char.IsUpper(content[i]))
					{
						seperated += content[i].ToString();
						upper = true;
					}
					else
					{
						result += content[i];
					}
				}
			}

			return result + " " + seperated;
		}

		/// <summary>
		/// Returns the Ribbon Tab by using the Tab Name
		/// </summary>
		/// <param name="tabName">Tab name</param>
		/// <returns></returns>
		public static RibbonTab GetRibbonTab(string tabName)
		{
			RibbonControl ribbon = ComponentManager.Ribbon;
			foreach (RibbonTab tab in ribbon.Tabs)
			{
				if (tab.Name == tabName)
				{
					return tab;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the Ribbon Panel by using the Tab Name and Panel Name
		/// </summary>
		/// <param name="tabName">Tab name</param>
		/// <param name="panelName">Panel name</param>
		/// <returns></returns>
		public static Autodesk.Windows.RibbonPanel GetRibbonPanel(string tabName, string panelName)
		{
			RibbonControl ribbon = ComponentManager.Ribbon;
			foreach (RibbonTab tab in ribbon.Tabs)
			{
				if (tab.Name == tabName)
				{
					foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
					{
						if (panel.Source.AutomationName == panelName)
						{
							return panel;
						}
					}
				}
			}

			return null;
		}
		/// <summary>
		/// Returns the Ribbon Item (button) by using the Tab Name, Panel Name and Item Name (button name)
		/// </summary>
		/// <param name="tabName">Tab name</param>
		/// <param name="panelName">Panel name</param>
		/// <param name="itemName">Button name</param>
		/// <returns></returns>
		public static Autodesk.Windows.RibbonItem GetRibbonItem(string tabName, string panelName, string itemName)
		{
			RibbonControl ribbon = ComponentManager.Ribbon;
			foreach (RibbonTab tab in ribbon.Tabs)
			{
				if (tab.Name == tabName)
				{
					foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
					{
						if (panel.Source.AutomationName == panelName)
						{
							return panel.FindItem($"CustomCtrl_{tabName}_{panelName}_{itemName}");
						}
					}
				}

			}

			return null;
		}

		/// <summary>
		/// Returns RibbonItem
		/// </summary>
		/// <param name="rvtUIApp">Revit UI Application</param>
		/// <param name="tabName">Tab name</param>
		/// <param name="panelName">Panel name</param>
		/// <param name="ribbonItemName">RibboItem name (button)</param>
		/// <returns></returns>
		public static Autodesk.Revit.UI.RibbonItem GetUIRibbonItem(UIApplication rvtUIApp, string tabName, string panelName, string ribbonItemName)
		{
			List<Autodesk.Revit.UI.RibbonPanel> panels = rvtUIApp.GetRibbonPanels(tabName);
			Autodesk.Revit.UI.RibbonPanel panel = null;
			foreach (Autodesk.Revit.UI.RibbonPanel p in panels)
			{
				if (p.Name.Equals(panelName)) panel = p;
			}

			if (panel == null) return null;

			IList<Autodesk.Revit.UI.RibbonItem> ribbonItems = panel.GetItems();
			Autodesk.Revit.UI.RibbonItem found = null;
			foreach (Autodesk.Revit.UI.RibbonItem item in ribbonItems)
			{
				if (item.Name.Equals(ribbonItemName)) found = item;
			}

			return found;
		}

		/// <summary>
		/// Returns RibbonItem
		/// </summary>
		/// <param name="panels">Ribbon panels</param>
		/// <param name="panelName">Panel name</param>
		/// <param name="ribbonItemName">RibboItem name (button)</param>
		/// <returns></returns>
		public static Autodesk.Revit.UI.RibbonItem GetUIRibbonItem(List<Autodesk.Revit.UI.RibbonPanel> panels, string panelName, string ribbonItemName)
		{
			Autodesk.Revit.UI.RibbonPanel panel = null;
			foreach (Autodesk.Revit.UI.RibbonPanel p in panels)
			{
				if (p.Name.Equals(panelName)) panel = p;
			}

			if (panel == null) return null;

			IList<Autodesk.Revit.UI.RibbonItem> ribbonItems = panel.GetItems();
			Autodesk.Revit.UI.RibbonItem found = null;
			foreach (Autodesk.Revit.UI.RibbonItem item in ribbonItems)
			{
				if (item.Name.Equals(ribbonItemName)) found = item;
			}

			return found;
		}

		/// <summary>
		/// Return ComboBox using the Tab Name, Panel Name and Item Name (button name)
		/// </summary>
		/// <param name="rvtUIApp">Revit UI Application</param>
		/// <param name="tabName">Tab name</param>
		/// <param name="panelName">Panel name</param>
		/// <param name="ribbonItemName">RibboItem name (button)</param>
		/// <returns></returns>
		public static ComboBox GetUIRibbonCombo(UIApplication rvtUIApp, string tabName, string panelName, string ribbonItemName)
		{
			Autodesk.Revit.UI.RibbonItem ribbonItem = GetUIRibbonItem(rvtUIApp.GetRibbonPanels(tabName), panelName, ribbonItemName);


			return ribbonItem as ComboBox;
		}

		public static TextBox GetUIRibbonTextBox(UIApplication rvtUIApp, string tabName, string panelName, string ribbonItemName)
		{
			Autodesk.Revit.UI.RibbonItem ribbonItem = GetUIRibbonItem(rvtUIApp.GetRibbonPanels(tabName), panelName, ribbonItemName);

			return ribbonItem as TextBox;
		}

		/// <summary>
		/// Returns the Text of the Combo Item because it is an Item inside a combo that is returned as a RibbonItem by Autodesk.
		/// </summary>
		/// <param name="rvtUIApp">Revit UI Application</param>
		/// <param name="tabName">Tab name</param>
		/// <param name="panelName">Panel name</param>
		/// <param name="comboName">Combo Name</param>
		/// <returns></returns>
		public static string GetSelectedComboItem(UIApplication rvtUIApp, string tabName, string panelName, string comboName)
		{
			List<Autodesk.Revit.UI.RibbonPanel> panels = rvtUIApp.GetRibbonPanels(tabName);
			Autodesk.Revit.UI.RibbonPanel panel = null;
			foreach (Autodesk.Revit.UI.RibbonPanel p in panels)
			{
				if (p.Name.Equals(panelName)) panel = p;
			}

			if (panel == null) return string.Empty;

			IList<Autodesk.Revit.UI.RibbonItem> ribbonItems = panel.GetItems();
			Autodesk.Revit.UI.RibbonItem found = null;
			foreach (Autodesk.Revit.UI.RibbonItem item in ribbonItems)
			{
				if (item.Name.Equals(comboName)) found = item;
			}

			if (found is ComboBox combo) return combo.Current.ItemText;
			return "";
		}

		/// <summary>
		/// Returns the AdWindows RibbonItem (button) using the Tab Name, Panel Name and Item Name (button name)
		/// </summary>
		/// <param name="tabName">Ribbon tab name</param>
		/// <param name="panelName">Ribbon Panel Name</param>
		/// <param name="itemName">Ribbon Item (button) Name</param>
		/// <returns></returns>
		public static Autodesk.Windows.RibbonItem GetAWRibbonItem(string tabName, string panelName, string itemName)
		{
			RibbonControl ribbon = ComponentManager.Ribbon;
			foreach (RibbonTab tab in ribbon.Tabs)
			{
				if (tab.Name == tabName)
				{
					foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
					{
						if (panel.Source.AutomationName == panelName)
						{
							return panel.FindItem($"CustomCtrl_{tabName}_{panelName}_{itemName}");
						}
					}
				}

			}

			return null;
		}

		public static Autodesk.Windows.RibbonItem GetAWRibbonItemAutomation(string tabName, string panelName, string itemName)
		{
			RibbonControl ribbon = ComponentManager.Ribbon;
			foreach (RibbonTab tab in ribbon.Tabs)
			{
				if (tab.AutomationName == tabName)
				{
					foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
					{
						if (panel.Source.AutomationName == panelName)
						{
							return panel.FindItem($"CustomCtrl_{tabName}_{panelName}_{itemName}");
						}
					}
				}

			}

			return null;
		}

		/// <summary>
		/// Returns the AdWindows RibbonPanel using the Tab Name and Panel Name
		/// </summary>
		/// <param name="tabName">Ribbon tab name</param>
		/// <param name="panelName">Ribbon Panel Name</param>
		/// <returns></returns>
		public static Autodesk.Windows.RibbonPanel GetAWRibbonPanel(string tabName, string panelName)
		{
			RibbonControl ribbon = ComponentManager.Ribbon;
			foreach (RibbonTab tab in ribbon.Tabs)
			{
				if (tab.Id == tabName) // this works as the tab Id remains the same even after Language change.
				{
					foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
					{
						if (panel.Source.AutomationName == panelName)
						{
							return panel;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the AdWindows Ribbon Tab by using the Tab Name
		/// </summary>
		/// <param name="tabName">Tab name</param>
		/// <returns></returns>
		public static RibbonTab GetAWRibbonTab(string tabName)
		{
			RibbonControl ribbon = ComponentManager.Ribbon;
			foreach (RibbonTab tab in ribbon.Tabs)
			{
				if (tab.Id == tabName) // this works as the tab Id remains the same even after Language change.
				{
					return tab;
				}
			}
			return null;
		}

		private static void SaveBitmap(BitmapSource image, string filename)
		{
			if (image == null) return;
			filename = String.Concat(filename.Split(Path.GetInvalidFileNameChars()));
			string outputDir = @"C:\temp\adw";
			outputDir = Path.Combine(outputDir, filename);
			try
			{
			PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
			BitmapFrame frame = BitmapFrame.Create(image);
			pngEncoder.Frames.Add(frame);
			using (var fileStream = new FileStream(outputDir, FileMode.Create))
			{
				pngEncoder.Save(fileStream);
				fileStream.Close();
			}
			}
			catch
			{

			}
		}

		public static void SaveRibbonImage(UIApplication uiapp)
		{
			Autodesk.Windows.RibbonTabCollection tabs = ComponentManager.Ribbon.Tabs;
			foreach (Autodesk.Windows.RibbonTab tab in tabs)
			{
				Debug.WriteLine($"------> {tab.Title}");

				foreach (Autodesk.Windows.RibbonPanel rp in tab.Panels)
				{
					Debug.WriteLine($"		----> Panel ID : {rp.Id}");

					foreach (Autodesk.Windows.RibbonItem ri in rp.Source.Items)
					{
						if (ri is Autodesk.Windows.RibbonRowPanel panel)
						{
							foreach (var ctrl in panel.Items)
							{
								Debug.WriteLine($"			----> Item name : {ctrl.Text}");

								if (ctrl.LargeImage is BitmapSource bs)
								{
									SaveBitmap(bs, $"{ctrl.Text}.png");
								}
							}

						}
						else
						{
							Debug.WriteLine($"			----> Item name : {ri.Text}");
							BitmapSource bs = ri.LargeImage as BitmapSource;
							SaveBitmap(bs, ri.Text + ".png");
						}
						
					}
				}
			}
		}

		private static string GetItemUniqueId(RibbonTab tab, Autodesk.Windows.RibbonPanel panel)
		{
			return $"{tab.AutomationName}_{panel.Source.AutomationName}_"; 
		}

		public static RibbonTextBox GetAWRibbonTextbox(string tabName, string panelName, string itemName)
		{
			return GetAWRibbonItem(tabName, panelName, itemName) as RibbonTextBox; 
		}

		public static RibbonCombo GetAWRibbonCombo(string tabName, string panelName, string itemName)
		{
			return GetAWRibbonItem(tabName, panelName, itemName) as RibbonCombo; 
		}

		public static bool ValidateAndReformatRibbonTextBox(TextBox box, Units units, ForgeTypeId unitType, double defaultVal = 0)
		{
			string inputText;
			if (string.IsNullOrEmpty(box.Value?.ToString()))
			{
				inputText = defaultVal.ToString();
			}
			else
			{
				inputText = box.Value.ToString();
			}
			if (ValidateAndReformatInput(inputText, units, unitType, out string textOut, out double val))
			{
				box.Value = textOut;
				return true;
			}
			ValidateAndReformatInput(defaultVal.ToString(), units, unitType, out textOut, out val);
			box.Value = textOut;
			return false;
		}


		public static bool ValidateAndReformatInput(string text, Units units, ForgeTypeId unitType, out string textOut, out double value)
		{
			value = 0;
			textOut = string.Empty;

			if (!UnitFormatUtils.TryParse(units, unitType, text, out value))
			{
				return false;
			}

			textOut = FormatValue(units, unitType, value);

			return true;
		}

		public static string FormatValue(Units units, ForgeTypeId unitType, double value)
		{
			FormatValueOptions formatValueOptions = GetFormatValueOptions(units.GetFormatOptions(unitType));

			return UnitFormatUtils.Format(units, unitType, value, false, formatValueOptions);
		}

		public static FormatValueOptions GetFormatValueOptions(FormatOptions currentFormatOptions)
		{
			FormatValueOptions formatValueOptions = new FormatValueOptions();
			formatValueOptions.AppendUnitSymbol = true;
			formatValueOptions.SetFormatOptions(currentFormatOptions);
			return formatValueOptions;
		}

		public static bool GetTextBoxValue(UIApplication rvtUIApp, Units units, string tabName, string panelName, string itemName, out double value)
		{
			TextBox ribbonItem = GetUIRibbonTextBox(rvtUIApp, tabName, panelName, itemName);
			value = 0;
			if (ribbonItem.Value == null)
			{
				return false;
			}
			if (!UnitFormatUtils.TryParse(units, SpecTypeId.Length, ribbonItem.Value.ToString(), out value))
			{
				return false;
			}
			return true;
		}
	}
}
