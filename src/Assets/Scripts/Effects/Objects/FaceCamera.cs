/*
 * Turns the object toward the main camera once in Start. It copies either only the camera's yaw
 * (optionally turned 180°) or the full camera rotation tilted -90° about local X. When updateFace
 * is set, Update repeats the full-rotation version every frame.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{

	public bool updateFace;
	public bool onlyY;
	public bool flipY;

	// Use this for initialization
	void Start()
	{
		if(onlyY == true)
		{
			transform.rotation = Quaternion.Euler(new Vector3(0,Camera.main.transform.rotation.eulerAngles.y,0));
			if(flipY)
			{
				transform.Rotate(new Vector3(0,1f,0),180,Space.Self);
			}
		}
		else
		{
			transform.rotation = Camera.main.transform.rotation;
			transform.Rotate(new Vector3(1f,0f,0f),-90f,Space.Self);
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if(!updateFace)
		{
			return;
		}

		transform.rotation = Camera.main.transform.rotation;
		transform.Rotate(new Vector3(1f,0f,0f),-90f,Space.Self);
	}

}
