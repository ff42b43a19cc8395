/*
 * Displays statistics for the GPX selection: the constructor binds the view to a
 * StatisticsViewModel resolved from the service provider and subscribes to two GPXManager events,
 * and each handler reloads LstInfo's items from GetStatsCols.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OMN2.Map;
using OMN2.ViewModels;
using Xamarin.Forms;

namespace OMN3.UI
{
	public partial class GEEditorInfoPanel : ContentView
	{
		public GEEditorInfoPanel()
		{
			InitializeComponent();

			StatisticsViewModel vmStatistics = Startup.ServiceProvider.GetService<StatisticsViewModel>();
			BindingContext = vmStatistics;

			GPXManager.RefreshGEInfo += RefreshInfoPanel;
			GPXManager.GPXSelectionEventUpdate += GPXManager_GPXSelectionEventUpdate;
		}

		/// <summary>
		/// This handler is async void because its event takes a void method, while RefreshGEInfo
		/// takes the Task-returning RefreshInfoPanel.
		/// </summary>
		private async void GPXManager_GPXSelectionEventUpdate()
		{
			StatisticsViewModel vmStatistics = Startup.ServiceProvider.GetService<StatisticsViewModel>();
			LstInfo.ItemsSource = await vmStatistics.GetStatsCols();
		}

		private async Task RefreshInfoPanel()
		{
			StatisticsViewModel vmStatistics = Startup.ServiceProvider.GetService<StatisticsViewModel>();
			LstInfo.ItemsSource = await vmStatistics.GetStatsCols();
		}
	}
}
