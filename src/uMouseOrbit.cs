/*
 * Orbits the camera around a target: dragging with the left mouse button changes yaw and pitch,
 * and the scroll wheel changes the distance.
 */
using UnityEngine;
 
public class uMouseOrbit : MonoBehaviour {
 
    public Transform target;
    public float distance = 10.0f;
    public float xSpeed = 300f;
    public float ySpeed = 300f;
 
    public int zoomRate = 50;
 
    private float x = 0.0f;
    private float y = 0.0f;
    private bool  rot = false;
 
    // Use this for initialization
    public void  Start (){
        // Seeds the angles from the current rotation so the first Update keeps the present
        // orientation.
        Vector3 angles = transform.eulerAngles;
        x = angles.y;
        y = angles.x;
    }
 
 
 
    public void  Update (){
        if (target == null) {
            return;
        }
 
        if (Input.GetMouseButtonDown(0))
            rot = true;
        else if (Input.GetMouseButtonUp(0))
            rot = false;
 
        if (rot == true) {
            x += Input.GetAxis("Mouse X") * xSpeed * Time.deltaTime;
            y -= Input.GetAxis("Mouse Y") * ySpeed * Time.deltaTime;
        }
        // Scaled by the distance, so each zoom step is proportional: at distance 10 with scroll
        // 0.1, deltaTime 0.02 and zoomRate 50, the change is -1, giving 9.
        distance += -Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * zoomRate * Mathf.Abs(distance);
 
        Quaternion rotation = Quaternion.Euler(y, x, 0);
        // Places the camera distance units behind the target along the rotated forward axis, so it
        // faces the target.
        Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;
 
        transform.rotation = rotation;
        transform.position = position;
    }
}
