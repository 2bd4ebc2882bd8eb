/*
 * Shows a delivery's stops on a map and picks a zoom level that fits them. Prepare copies the
 * navigation parameters into properties. Initialize then loads the delivery from DeliveryPlusDB,
 * geocodes each of its stops through IMapService, and centers the map. The order matters:
 * geocoding needs CurrentDelivery, and centering falls back on the geocoded stops. BuildMapBounds
 * then sets ZoomLevel from the farthest stop. ViewStopsCommand hands the same company, route and
 * date back to the caller and closes.
 */
using DeliveryPlus.Core.DBServices;
using DeliveryPlus.Core.DBServices.Models;
using DeliveryPlus.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DeliveryPlus.Core.ViewModels
{
	public class MapStopsViewModel : BaseViewModel<MapStopsViewModel.Parameters, MapStopsViewModel.Parameters>
	{
		/// <summary>
		/// Used both as the incoming parameters and as the return value; only ViewStopsCommand sets
		/// Action.
		/// </summary>
		public class Parameters : BaseViewParameters
		{
			public string Company { get; set; }
			public string Route { get; set; }
			public DateTime ShipDate { get; set; }
			public bool AllowViewButton { get; set; }
            public string Action { get; set; }
		}
		private string _company = string.Empty;
		private DateTime _shipDate = DateTime.MinValue;
		private string _route = string.Empty;
		private Delivery _currentDelivery = null;
		private Position _mapCenter = null;

		private List<GeocodedLocation> _geocodedStopLocations = null;
		private int _zoomLevel;
		private bool _showViewStopsButton;

		/// <summary>
		/// Holds one distance in km for each zoom level from 0 to 17, refilled on every
		/// MinimumZoomLevel call.
		/// </summary>
		private readonly double[] _zoomDistances = new double[18];
		private readonly IGeolocator locator = CrossGeolocator.Current;
		private class MapSpan
		{
			public double LatitudeDegrees { get; set; }
			public double LongitudeDegrees { get; set; }
		}

		public MapStopsViewModel(IMvxNavigationService navigationService)
			: base(navigationService)
		{
			_geocodedStopLocations = new List<GeocodedLocation>();

		}

		public override void Prepare(Parameters parameter)
		{
			this.Company = parameter.Company;
			this.ShipDate = parameter.ShipDate;
			this.Route = parameter.Route;
            this.ShowViewStopsButton = parameter.AllowViewButton;
		}

		public override async Task Initialize()
		{
			try
			{
				await base.Initialize();

				// Any exception in these steps is swallowed by the empty catch, which leaves the
				// later properties at their previous values.
				CurrentDelivery = await DeliveryPlusDB.GetDelivery(Company, Route, ShipDate);

				GeocodedStopLocations = await GeocodeStops();
				MapCenter = await CenterMap();

				// Runs without being awaited, so ZoomLevel may change after Initialize has
				// returned; it asks the locator for the position a second time.
				BuildMapBounds();
			}
			catch
			{
			}

		}

		public async Task<List<GeocodedLocation>> GeocodeStops()
		{
			var results = new List<GeocodedLocation>();

			if (CurrentDelivery != null)
			{
				try
				{
					var map = Mvx.IoCProvider.Resolve<IMapService>();
					var stops = await DeliveryPlusDB.GetStopsForDelivery(CurrentDelivery.Company, CurrentDelivery.ShipDate, CurrentDelivery.Route);

					foreach (Stop s in stops)
					{
						// Join turns a null or empty Address2 into an empty field, and Replace
						// then collapses the doubled comma, e.g. "A,,C S Z" becomes "A,C S Z".
						var strAddress = string.Join(",", s.Address1, s.Address2, s.City + " " + s.State + " " + s.Zip).Replace(",,", ",");
						GeocodedLocation loc = null;

						// Stops that return a null location are skipped, so the result can be
						// shorter than the stop list.
						if ((loc = await map.GeocodeLocationAsync(s.Name, s.CurrentStopStatus, strAddress)) != null)
						{
							results.Add(loc);
						}
					}
				}
				catch (Exception )
				{
					Debug.WriteLine("Error with stop position");
				}
			}
			return results;
		}

		public async Task<Position> CenterMap()
		{
			Position currentLocation = null;

			try
			{
				locator.DesiredAccuracy = 50;

				// Waits at most 10 seconds; a timeout or failure is logged in the catch and falls
				// through to the fallback.
				var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
				if (position != null)
				{
					currentLocation = new Position() { Latitude = position.Latitude, Longitude = position.Longitude };
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine("Unable to getLocation: " + e.Message);
			}

			// Uses the device position first, then the first geocoded stop, and null when there
			// are no stops.
			var mapCenterPosition = currentLocation ?? (GeocodedStopLocations.Count > 0 ? GeocodedStopLocations[0].Position : null);
			return mapCenterPosition;
		}
		private async void BuildMapBounds()
		{
			// get current position
			var currentPosition = await CenterMap();
			if (currentPosition != null)
			{
				// get farthest distance between current position and stops
				double farthestDistance = 0;
				foreach (var location in GeocodedStopLocations)
				{
					// Stays 0 when there are no geocoded stops.
					farthestDistance = Math.Max(farthestDistance, Math.Abs(DistanceFromLatLonInKm(currentPosition.Latitude, currentPosition.Longitude, location.Position.Latitude, location.Position.Longitude)));
				}
				var zoomLevel = MinimumZoomLevel(currentPosition, farthestDistance);

				ZoomLevel = zoomLevel;
			}

		}

		// returns the minimum zoom level from a location that is greater than the given distance
		private int MinimumZoomLevel(Position fromPosition, double distance)
		{
			// calculate distances for each zoom level
			for (int i = 0; i < 18; ++i)
			{
				// The span halves at each level: i=0 gives 180 degrees, i=1 gives 90, and i=17
				// gives about 0.00137. That offset is added to both latitude and longitude.
				var degrees = 360 / Math.Pow(2, i + 1);
				_zoomDistances[i] = Math.Abs(DistanceFromLatLonInKm(fromPosition.Latitude, fromPosition.Longitude, fromPosition.Latitude + degrees, fromPosition.Longitude + degrees));
			}
			int result = -1;
			for (int i = 0; i < 18; ++i)
			{
				// Picks the first level whose reference distance is below the farthest stop.
				if (distance > _zoomDistances[i])
				{
					result = i;
					break;
				}
			}
			// Only "no entry smaller than the distance" gives 18; a farthest stop more than 180
			// degrees' worth away keeps index 0, the widest view.
			if (result == -1)
				result = 18;
			return result;
		}

		/// <summary>
		/// Haversine distance on a sphere with radius 6371 km; arguments are in degrees.
		/// </summary>
		private double DistanceFromLatLonInKm(double lat1, double lon1, double lat2, double lon2)
		{
			int R = 6371; // Radius of the earth in km
			double dLat = Deg2rad(lat2 - lat1);  // Deg2rad below
			double dLon = Deg2rad(lon2 - lon1);
			double a =
				Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
				Math.Cos(Deg2rad(lat1)) * Math.Cos(Deg2rad(lat2)) *
				Math.Sin(dLon / 2) *
				Math.Sin(dLon / 2);
			// c is the central angle in radians, so R * c runs from 0 to about 20015 km.
			double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
			var result = R * c; // Distance in km
			return result;
		}

		private double Deg2rad(double deg)
		{
			return deg * (Math.PI / 180);
		}


		public Delivery CurrentDelivery
		{
			get => _currentDelivery;
			private set
			{
				// Raises PropertyChanged only when the reference changes.
				if (_currentDelivery != value)
				{
					_currentDelivery = value;
					RaisePropertyChanged(() => CurrentDelivery);
				}
			}
		}

		public Position MapCenter { get => _mapCenter; private set => SetProperty(ref _mapCenter, value); }

		public List<GeocodedLocation> GeocodedStopLocations { get => _geocodedStopLocations; private set => SetProperty(ref _geocodedStopLocations, value); }

		public int ZoomLevel { get => _zoomLevel; set => SetProperty(ref _zoomLevel, value); }
		public bool ShowViewStopsButton { get => _showViewStopsButton; set => SetProperty(ref _showViewStopsButton, value); }

		public string Company { get => _company; set => SetProperty(ref _company, value); }

		public DateTime ShipDate { get => _shipDate; set => SetProperty(ref _shipDate, value); }

		public string Route { get => _route; set => SetProperty(ref _route, value); }

		/// <summary>
		/// Builds a new command on each get. It returns Parameters tagged "VIEWSTOPS" with the
		/// current Company, ShipDate and Route, leaves AllowViewButton false, and closes the view
		/// so the caller receives them.
		/// </summary>
		public MvxCommand ViewStopsCommand => new MvxCommand(() =>
		{
			SetReturnValue(new MapStopsViewModel.Parameters()
			{ Action = "VIEWSTOPS", Company = this.Company, ShipDate = this.ShipDate, Route = this.Route });
			CallClose();
		});
	}
}
