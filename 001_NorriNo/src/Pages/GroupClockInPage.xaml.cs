/*
 * Shows a group clock-in screen backed by a view model built from the chosen groups, employees and
 * completion callback, which listens for notifications only while the page is visible.
 */
using System;
using System.Collections.Generic;
using PelbeRa.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorriNo.ViewModels;

namespace NorriNo.Pages {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class GroupClockInPage: VCContentPage {
    public GroupClockInPage (List<Group> selectedGroups, List<Employee> selectedEmployees, Action completedHandler) {
      InitializeComponent ();
      BindingContext = new GroupClockInViewModel (selectedGroups, selectedEmployees, completedHandler);
    }

    protected override void OnAppearing () {
      base.OnAppearing ();
      // The as-cast yields null if BindingContext was replaced with another type, so subscribing
      // is skipped rather than throwing.
      var viewModel = this.BindingContext as GroupClockInViewModel;
      if (viewModel != null) {
        viewModel.SubscribeNotifications ();
      }
    }

    /// <summary>
    /// Pairs with OnAppearing, so each appearance adds one subscription and each disappearance
    /// removes it.
    /// </summary>
    protected override void OnDisappearing () {
      base.OnDisappearing ();
      var viewModel = this.BindingContext as GroupClockInViewModel;
      if (viewModel != null) {
        viewModel.UnsubscribeNotifications ();
      }
    }
  }
}
