/*
 * Starts the add-in on a fresh controlled application and checks its ribbon tab. The Select Filter
 * button must be there, no two buttons may name the same command class, and each button's class
 * name must create an IExternalCommand from the add-in's assembly.
 */
using System.Linq;
using Autodesk.Revit.UI;
using Xunit;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace ObvoLia.Tests
{
	public class StartTests
	{
		[Fact]
		public void OnStartupMakesTheTabWithOneButtonPerCommand()
		{
			UIControlledApplication controlled = new UIControlledApplication(new RevitApplication());
			Assert.Equal(Result.Succeeded, new App().OnStartup(controlled));
			var buttons = controlled.GetRibbonPanels(App.TabName).SelectMany(p => p.GetItems()).Cast<PushButton>().ToList();
			Assert.Contains(buttons, b => b.ClassName == typeof(SelectFilter).FullName && b.ItemText == "Select Filter");
			Assert.Equal(buttons.Count, buttons.Select(b => b.ClassName).Distinct().Count());
			// Every button names a command class of the add-in, as Revit creates it by reflection.
			Assert.All(buttons, b => Assert.IsAssignableFrom<IExternalCommand>(typeof(App).Assembly.CreateInstance(b.ClassName)));
		}
	}
}
