using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Script that allows to drag and eventually return the GameObject into a RectTransform to its starting position
/// This class must be attached to the object you want to drag.
/// </summary>
public class DragPanel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    #region Private Variables
        
    /// <summary>
    /// Indicates if the mouse button is pressed
    /// </summary>
    private bool isMouseDown;

    /// <summary>
    /// Starting point of the mouse
    /// </summary>
    private Vector3 startMousePosition;    

    /// <summary>
    /// Starting point of the object
    /// </summary>
    private Vector3 startPosition;
    #endregion
    

        
    #region Public Variables

    /// <summary>
    /// If the GameObject has to return to its startPosition
    /// </summary>
    public bool shouldReturn = false;
    #endregion
    #region Unity Methods

    /// <summary>
    /// Use this for initialization
    /// </summary>
    private void Start()
    {}

    /// <summary>
    /// Fired when pressed
    /// </summary>
    /// <param name="dt"></param>
    public void OnPointerDown(PointerEventData dt)
    {
        //indicates the mouse is down
        isMouseDown = true;

        //Save the object starting position
        startPosition = transform.position;

        //Save the mouse position in the screen
        startMousePosition = Input.mousePosition;
    }

    /// <summary>
    /// Fired when mouse is up
    /// </summary>
    /// <param name="dt"></param>
    public void OnPointerUp(PointerEventData dt)
    {
        //Reset the flag isMouseDown
        isMouseDown = false;

        //If has to return to the original position...
        if(shouldReturn)
            //...sets the position back to the saved one
            transform.position = startPosition;
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    private void Update()
    {
        //If the mouse button is down...
        if(isMouseDown)
        {
            //...saves the mouse new position
            Vector3 mousePos = Input.mousePosition;

            //...calculates how much it is changed respect to the start position
            Vector3 mouseOffset = mousePos - startMousePosition;

            //...creates the new position summing the start one with the changes
            Vector3 newPos = startPosition + mouseOffset;
            
            //...and updates the position setting the new one
            transform.position = newPos;
        }
    }
    #endregion
}
