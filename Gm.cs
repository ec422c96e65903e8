// temporary check-only stand-in (not part of the project)
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace Xamarin.Forms.GoogleMaps {
public struct Position { public Position(double lat, double lng){Latitude=lat;Longitude=lng;} public double Latitude{get;} public double Longitude{get;} }
public class Pin { public Position Position{get;set;} public object Tag{get;set;} public string Label{get;set;} public BitmapDescriptor Icon{get;set;} }
public class BitmapDescriptor{} public static class BitmapDescriptorFactory{ public static BitmapDescriptor FromBundle(string s)=>new BitmapDescriptor(); }
public class Polygon { public IList<Position> Positions{get;}=new List<Position>(); public Color FillColor{get;set;} public Color StrokeColor{get;set;} public float StrokeWidth{get;set;} public object Tag{get;set;} }
public class Polyline { public IList<Position> Positions{get;}=new List<Position>(); public Color StrokeColor{get;set;} public float StrokeWidth{get;set;} }
public class CameraPosition { public Position Target{get;set;} }
public class CameraIdledEventArgs:EventArgs{ public CameraPosition Position{get;set;} }
public class CameraMoveStartedEventArgs:EventArgs{ public bool IsGesture{get;set;} }
public class Map : View {
 public IList<Polygon> Polygons{get;}=new ObservableCollection<Polygon>();
 public IList<Polyline> Polylines{get;}=new ObservableCollection<Polyline>();
 public IList<Pin> Pins{get;}=new ObservableCollection<Pin>();
 public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
 public event EventHandler<CameraIdledEventArgs> CameraIdled;
 public void RaiseIdle(CameraPosition p)=>CameraIdled?.Invoke(this,new CameraIdledEventArgs{Position=p});
 public void RaiseMove(bool g)=>CameraMoveStarted?.Invoke(this,new CameraMoveStartedEventArgs{IsGesture=g});
 public static readonly BindableProperty MyLocationEnabledProperty=BindableProperty.Create("MyLocationEnabled",typeof(bool),typeof(Map),false);
 public bool MyLocationEnabled{get=>(bool)GetValue(MyLocationEnabledProperty);set=>SetValue(MyLocationEnabledProperty,value);}
 public static readonly BindableProperty SelectedPinProperty=BindableProperty.Create("SelectedPin",typeof(Pin),typeof(Map));
 public Pin SelectedPin{get=>(Pin)GetValue(SelectedPinProperty);set=>SetValue(SelectedPinProperty,value);}
 public bool IsShowingUser{get;set;}
}
}
