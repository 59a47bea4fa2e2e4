/*
 * Sets up a page that builds a GroupClockOutViewModel from the chosen groups, the chosen employees
 * and a completion callback. It ties the view model's notifications to when the page is visible,
 * subscribing on appearing and unsubscribing on disappearing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorriNo.ViewModels;
using PelbeRa.Core.Models;

namespace NorriNo.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GroupClockOutPage : VCContentPage
	{
		public GroupClockOutPage(List<Group> selectedGroups, List<Employee> selectedEmployees, Action completedHandler)
		{
			InitializeComponent();

			BindingContext = new GroupClockOutViewModel(selectedGroups, selectedEmployees, completedHandler);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// If the binding context has been replaced with another type, the cast yields null and
			// the null-conditional call skips subscribing.
			var viewModel = BindingContext as GroupClockOutViewModel;
			viewModel?.SubscribeNotifications();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			var viewModel = BindingContext as GroupClockOutViewModel;
			viewModel?.UnsubscribeNotifications();
		}
	}
}
