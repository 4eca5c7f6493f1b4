// Stand-in for the Online Maps store asset: no map is drawn; it keeps the centre, the zoom and the markers.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class OnlineMaps : MonoBehaviour
{
    /// <summary>The map centre: x longitude, y latitude.</summary>
    public Vector2 position;
    public int zoom;
    public List<OnlineMapsMarker> markers = new List<OnlineMapsMarker>();

    public void AddMarker(Vector2 markerPosition, string label)
    {
        markers.Add(new OnlineMapsMarker { position = markerPosition, label = label });
    }

    public void RemoveAllMarkers()
    {
        markers.Clear();
    }
}

public class OnlineMapsMarker
{
    public Vector2 position;
    public string label;

    public override string ToString()
    {
        return label + " at " + position.x.ToString(CultureInfo.InvariantCulture) + "," + position.y.ToString(CultureInfo.InvariantCulture);
    }
}
