using System;
using UnityEngine;


//This is the script you attach to some kind of grid GameObject to make it use this effect
//It just provides an example of how to interact with the grid on collisions and non frame rate dependant updates
public class TouchGrid : MonoBehaviour {

	//References
    public Camera CameraRaycast;

    //Colors
    public Color m_StartColor = Color.blue;//make sure not to use transparency, the grid will fade to this instead
    public Color m_TargetColor = Color.blue;

    //randomises color over time if toggled
    public bool m_RandomiseColor = false;

	//Physics
	public float m_ExplosiveForce = 1f;//this will translate into acceleration
	public float m_ImplosiveForce = 1f;//this will translate into acceleration
    public float m_ForceRadius = 1f;//how far out do tou want the force to impact the grid

	//references
	private VectorGrid m_VectorGrid = null;//our binded grid script

	//quick GUI box
	private GUIStyle m_BoxStyle;

	//for random color over time
	private float m_ColorInterp = 0f;
	private Color m_RandomColorInterp = Color.blue;

    //for storing last recorded touch for when we dont have a touch
	private Touch m_lastTouch;

    void Start()
    {
        // Caps the frame rate at 60 fps. Touch forces are applied once per frame, so this also
        // limits how often they are applied.
        Application.targetFrameRate = 60;
        m_VectorGrid = GetComponent<VectorGrid>();
    }

    void Update()
    {
        //Input detection, touch screen applies an explosive force (TouchGrid supports multitouch)
        bool explode = Input.GetKey(KeyCode.LeftCommand);
        Color ForceColor = m_RandomiseColor ? m_RandomColorInterp : m_StartColor;

        //this works on mobile, and when compiled on handheld
        if (Input.touchCount > 0)
        {
            int count = Input.touchCount;
            for (int i = 0; i < count; i++)
            {
                Ray ray = CameraRaycast.ScreenPointToRay(Input.touches[i].position);
                // The distance along the ray is the z gap between grid and camera. It lands on the
                // grid plane only for rays parallel to z, so z is then pinned to the grid.
                Vector3 dist = ray.GetPoint(m_VectorGrid.transform.position.z - CameraRaycast.transform.position.z);
                dist.z = m_VectorGrid.transform.position.z;
                // Each touch adds a tenth of m_ExplosiveForce, e.g. 1 gives 0.1.
                m_VectorGrid.AddGridForce(dist, m_ExplosiveForce * 0.1f, m_ForceRadius, ForceColor, true);

            }
        }

        //keep updating a random color for our target and randomly interpolate towards it
        if (m_RandomiseColor)
        {
            UpdateRandomColor();
        }
    }

    //updates randomised color variables
    void UpdateRandomColor()
    {
        //note this is framerate dependant, it also means more steps on high framerates
        m_ColorInterp += Time.deltaTime;
        // Subtracting 1 keeps the overshoot, e.g. 1.02 becomes 0.02, so the blend continues
        // smoothly into the next target.
        if (m_ColorInterp > 1f)
        {
            m_ColorInterp--;
            m_StartColor = m_TargetColor;
            m_TargetColor = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
        }
        // Linear blend with m_ColorInterp in 0..1, e.g. 0.25 is a quarter of the way from start to
        // target.
        m_RandomColorInterp = m_StartColor + (m_TargetColor - m_StartColor) * m_ColorInterp;
    }

    //convinience function to help with GUI
    private Texture2D MakeTex(int width, int height, Color col)
    {
        // One entry per pixel, e.g. 2x2 needs 4 colors.
        Color[] pix = new Color[width * height];

        for (int i = 0; i < pix.Length; i++)
            pix[i] = col;

        Texture2D result = new Texture2D(width, height);
        result.SetPixels(pix);
        result.Apply();

        return result;
    }
}
