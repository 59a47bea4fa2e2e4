/*
 * Shows a map with circles for the current account's active geofences, pins for saved shift
 * locations while that account is clocked in, and an error label when no location is known. The
 * constructor draws the geofences once. OnAppearing adds pins and subscribes to location
 * notifications, and OnDisappearing clears the pins and unsubscribes, so each appearance rebuilds
 * the pins without duplicates.
 */
using System;
using NorriNo.Business;
using NorriNo.Controls;
using NorriNo.Models;
using NorriNo.Toolkit;
using PelbeRa;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace NorriNo.Pages
{
	public partial class MapPage : VCContentPage
	{
		/// <summary>
		/// Set once the map has centred on the user's location, so later location changes leave the
		/// view alone.
		/// </summary>
		bool _initialZoomed;

		public MapPage()
		{
			InitializeComponent();

			LocationSettingsButton.IsVisible = true;

			Map.Circles.Clear();
			var currentAccount = AccountManager.Instance.CurrentAccount;
			if (currentAccount != null)
			{
				foreach (var geofence in LocationService.Instance.GetActiveGeofences(currentAccount))
				{
					Map.Circles.Add(new CustomCircle
					{
						Position = new Position(geofence.CircularRegion.Latitude, geofence.CircularRegion.Longitude),
						Radius = geofence.CircularRegion.Radius
					});
				}
			}

			if (LocationService.Instance.LastKnownLocation != null)
			{
				ZoomToUserLocation();
			}
			else
			{
				var authorizationStatus = LocationService.Instance.GetGeoLocationAuthStatus();
				// Denied or restricted permission shows the disabled error. Any other status means
				// there is no fix yet, so the not-found error shows instead.
				if (authorizationStatus == GeoLocationAuthStatus.Denied || authorizationStatus == GeoLocationAuthStatus.Restricted)
				{
					LocationDisabledError.IsVisible = true;
					LocationNotFoundError.IsVisible = false;
				}
				else
				{
					LocationDisabledError.IsVisible = false;
					LocationNotFoundError.IsVisible = true;
				}
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			var currentAccount = AccountManager.Instance.CurrentAccount;

			var locations = Database.LocationDatabase.GetShiftLocations();

			if (currentAccount != null && currentAccount.GetClockState().ClockState == ClockState.ClockedIn)
			{
				foreach (var location in locations)
				{
					AddPin(location);
				}
			}

			if (LocationService.Instance.LastKnownLocation != null)
			{
				ZoomToUserLocation();
			}
			else if (locations.Count > 0)
			{
				// Without a user location, centres on the last entry in the shift location list.
				ZoomToPosition(locations[locations.Count - 1]);
			}
			else
			{
				ZoomOut();
			}

			// Removed again in OnDisappearing, so these handlers run only while the page is
			// visible.
			NotificationCenter.Subscribe(this, "LastKnownLocationChanged", OnLastKnownLocationChanged);
			NotificationCenter.Subscribe(this, "NewLocationSavedNotification", OnNewLocationSavedNotification);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			Map.Pins.Clear();

			NotificationCenter.Unsubscribe(this, "LastKnownLocationChanged");
			NotificationCenter.Unsubscribe(this, "NewLocationSavedNotification");
		}

		void OnLocationSettingsButtonClicked(object sender, EventArgs args)
		{
			DependencyService.Get<IPlatformInfo>().OpenPermissionSettings(false);
		}

		void OnLastKnownLocationChanged(object sender)
		{
			ZoomToUserLocation();
		}

		void OnNewLocationSavedNotification(object sender)
		{
			var location = LocationService.Instance.LastKnownLocation;
			AddPin(location);

			ZoomToPosition(location);
		}

		void ZoomToUserLocation()
		{
			// Once _initialZoomed is set, this does nothing, including when called from
			// OnLastKnownLocationChanged.
			if (!_initialZoomed)
			{
				var lastKnownLocation = LocationService.Instance.LastKnownLocation;

				if (lastKnownLocation != null)
				{
					_initialZoomed = true;
					ZoomToPosition(lastKnownLocation);
				}
				else
				{
					ZoomOut();
				}
			}
		}

		void AddPin(Location location)
		{
			var pos = new Position(location.Latitude, location.Longitude);
			var pin = new Pin
			{
				Type = PinType.Place,
				Position = pos,
				Label = location.Timestamp.ToLocalTime().ToString("t")
			};

			Map.Pins.Add(pin);
		}

		void ZoomToPosition(Location location)
		{
			Map.MoveToRegion(MapSpan.FromCenterAndRadius(
				new Position(location.Latitude, location.Longitude), Distance.FromMeters(500)));
			// ZoomOut does not change visibility; only this method sets it.
			Map.IsVisible = true;
		}

		void ZoomOut()
		{
			// A 20,000 km radius around 0,0 spans roughly the whole globe.
			Map.MoveToRegion(MapSpan.FromCenterAndRadius(
				new Position(0, 0), Distance.FromMeters(20000000)));
		}
	}
}
