// Stand-in for Syncfusion SfMaps (Syncfusion.SfMaps.XForms): a plain Xamarin.Forms view holding its layers, centre, zoom and markers; the imagery layer raises MarkerSelected when a marker is selected.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfMaps.XForms
{
    public enum LayerType { OSM, Bing }

    public enum MapMarkerIcon { Circle, Diamond, Square, Image }

    public class MapMarker
    {
        public string Label { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }

    public class MarkerSelectedEventArgs : EventArgs
    {
        public MapMarker MapMarker { get; set; }
    }

    public class TooltipSetting
    {
        public bool ShowTooltip { get; set; }
        public string ValuePath { get; set; }
        /// <summary>Seconds the tooltip stays.</summary>
        public double Duration { get; set; } = 2;
        public double FontSize { get; set; } = 12;
    }

    public class MapMarkerSetting
    {
        public MapMarkerIcon MarkerIcon { get; set; }
        public string ImageSource { get; set; }
        public Color IconColor { get; set; } = Color.Default;
        public double IconSize { get; set; } = 15;
        public double LabelSize { get; set; } = 12;
        public TooltipSetting TooltipSettings { get; set; } = new TooltipSetting();
    }

    public abstract class MapLayer : BindableObject
    {
    }

    public class ImageryLayer : MapLayer
    {
        public static readonly BindableProperty GeoCoordinatesProperty = BindableProperty.Create(nameof(GeoCoordinates), typeof(Point), typeof(ImageryLayer), default(Point));
        public static readonly BindableProperty MarkersProperty = BindableProperty.Create(nameof(Markers), typeof(ObservableCollection<MapMarker>), typeof(ImageryLayer), null, defaultValueCreator: b => new ObservableCollection<MapMarker>());

        public Point GeoCoordinates { get => (Point)GetValue(GeoCoordinatesProperty); set => SetValue(GeoCoordinatesProperty, value); }
        public ObservableCollection<MapMarker> Markers { get => (ObservableCollection<MapMarker>)GetValue(MarkersProperty); set => SetValue(MarkersProperty, value); }
        public LayerType LayerType { get; set; }
        public bool ResetOnDoubleTap { get; set; } = true;
        public bool CanCacheTiles { get; set; }
        public MapMarkerSetting MarkerSettings { get; set; } = new MapMarkerSetting();

        public event EventHandler<MarkerSelectedEventArgs> MarkerSelected;

        /// <summary>A tap on a marker (no screen here takes one, so a test or host calls this): raises MarkerSelected.</summary>
        public void SelectMarker(MapMarker marker)
        {
            MarkerSelected?.Invoke(this, new MarkerSelectedEventArgs { MapMarker = marker });
        }
    }

    /// <summary>
    /// This stub loads no tiles and draws no map or markers. ZoomLevel, EnablePanning and the layer
    /// settings are only stored.
    /// </summary>
    public class SfMaps : View
    {
        public static readonly BindableProperty ZoomLevelProperty = BindableProperty.Create(nameof(ZoomLevel), typeof(double), typeof(SfMaps), 1d);
        public static readonly BindableProperty EnablePanningProperty = BindableProperty.Create(nameof(EnablePanning), typeof(bool), typeof(SfMaps), true);

        public double ZoomLevel { get => (double)GetValue(ZoomLevelProperty); set => SetValue(ZoomLevelProperty, value); }
        public bool EnablePanning { get => (bool)GetValue(EnablePanningProperty); set => SetValue(EnablePanningProperty, value); }
        public ObservableCollection<MapLayer> Layers { get; } = new ObservableCollection<MapLayer>();

        public SfMaps()
        {
            // Layers bind to the map's binding context.
            Layers.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                    foreach (MapLayer layer in e.NewItems) SetInheritedBindingContext(layer, BindingContext);
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var layer in Layers) SetInheritedBindingContext(layer, BindingContext);
        }
    }
}
