/*
 * Keeps a scrolling grid of app entries keyed by string, each built from the "AppItem_Template"
 * resource and tracked in a dictionary that Start creates. ResetAppList, AddAppList and
 * AddIconList do nothing until Start has run. AddAppList builds an entry, fills its
 * AppInfoContainer and routes its click and drag messages to the config object. It then re-lays
 * the grid and scroll view and asks UIManager to rebuild draw calls. Show and Hide toggle the
 * object, and SlideIn and SlideOut tween it between the default and hidden local positions.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Wellanor;
using Wellanor.Util;
using Wellanor.Client;
using Wellanor.Client.UI;

public class ScrollViewController : MonoBehaviour
{
	#region SerializeField Variables //(assign in inspector)

	[SerializeField]
	private GameObject m_WellanorConfig;
	[SerializeField]
	private UIScrollView m_ScrollView;
	[SerializeField]
	private UIGrid m_ScrollGrid;

    [SerializeField]
    private Vector3 m_DefaultPosition = Vector3.zero;
    [SerializeField]
    private Vector3 m_HidePosition = new Vector3(0.0f, -520.0f, 0.0f);

    #endregion

    #region Variables

    /// <summary>
    /// Maps each caller's key to the transform of its grid entry, so one key can never produce two
    /// entries.
    /// </summary>
    private Dictionary<string, Transform> m_AppListObject;
	private bool isScrolling;

	#endregion


	void Start()
	{
		m_AppListObject = new Dictionary<string, Transform>();
		// A drag start sets the flag, and a finished drag or the view coming to rest clears it.
		m_ScrollView.onDragStarted = delegate {
			isScrolling = true;
		};
		m_ScrollView.onDragFinished = delegate {
			isScrolling = false;
		};
		m_ScrollView.onStoppedMoving = delegate {
			isScrolling = false;
		};
	}

    public ScrollViewController Show()
    {
        gameObject.SetActive(true);
        return this;
    }

    public ScrollViewController Hide()
    {
        gameObject.SetActive (false);
        return this;
    }

    public void SlideIn()
    {
        // The object is snapped to the hidden position first, so the tween starts from there
        // whatever position an earlier slide left.
        gameObject.transform.localPosition = m_HidePosition;
        // Eases to the default position over 0.5 seconds with a slight overshoot at the end; the
        // completion callback does nothing.
        iTween.MoveTo(gameObject, iTween.Hash(
            "position", m_DefaultPosition, "islocal", true, "time", 0.5F, "easetype", iTween.EaseType.easeOutBack,
            "oncomplete", (System.Action)delegate
            {
            }));
    }

    public void SlideOut()
    {
        // The mirror of SlideIn: it starts at the default position and accelerates down to the
        // hidden one over 0.35 seconds.
        gameObject.transform.localPosition = m_DefaultPosition;
        iTween.MoveTo(gameObject, iTween.Hash(
            "position", m_HidePosition, "islocal", true, "time", 0.35F, "easetype", iTween.EaseType.easeInCirc,
            "oncomplete", (System.Action)delegate
            {
            }));
    }

	/// <summary>
	/// Destroy all AppItem Object in Scroll Grid
	/// </summary>
	public void ResetAppList()
	{
		if (m_AppListObject != null)
		{
			foreach (KeyValuePair<string, Transform> item in m_AppListObject)
			{
				// Each entry's GameObject is destroyed, then the dictionary is cleared so it holds
				// no references to destroyed objects.
				Destroy(item.Value.gameObject);
			}
			m_AppListObject.Clear();
		}
	}
	
	/// <summary>
	/// Add object to Scroll Grid
	/// </summary>
	public void AddAppList(string key, AppInfo app, Texture2D tex = null)
	{
		// A null dictionary means Start has not run. A key that is already present leaves the
		// existing entry untouched, and the new app and texture are dropped.
		if (m_AppListObject == null || m_AppListObject.ContainsKey(key)) return;
		
		GameObject obj = Instantiate(Resources.Load("AppItem_Template")) as GameObject;
		obj.name = "AppItem_(" + key + ")";
		obj.transform.parent = m_ScrollGrid.transform;
		// Entries are parented under the grid at 65% scale and start at the origin; the grid
		// layout in ResetPosition places them.
		obj.transform.localScale = Vector3.one * 0.65f;
		obj.transform.localPosition = Vector3.zero;
		m_AppListObject.Add(key, obj.transform);
		
		var appContainer = obj.GetComponent<AppInfoContainer>();
		if (appContainer != null)
		{
			appContainer.App = app;
			// A null or empty host name shows as an empty label.
			var host = !string.IsNullOrEmpty(app.hostName) ? app.hostName : string.Empty;
			appContainer.Label.text = app.appName;
			appContainer.Host.text = host;
			// Without a texture the icon keeps the template's image, and AddIconList can supply
			// one later.
			if (tex != null)
			{
				appContainer.Icon.mainTexture = tex;
				appContainer.Icon.SetDirty();
			}
			appContainer.Icon.gameObject.SetActive(true);
		}
		var msg = obj.GetComponent<UIButtonMessage>();
		// Clicking the entry sends "OnClick" to the config object.
		msg.target = m_WellanorConfig;
		msg.functionName = "OnClick";

		var drag = obj.GetComponent<UIButtonDragMessage>();
		if (drag != null)
		{
			drag.m_Target = m_WellanorConfig;
		}
		
		// Every add re-lays the grid and zeroes its offset, then rebuilds the panel's draw calls
		// so the new entry is drawn.
		this.ResetPosition();
		this.ResetGridPosition();
        UIManager.Instance.RebuildPanelDrawCalls();
    }

	/// <summary>
	/// Add Icon Texture to an object created by function ScrollViewController.AddAppList
	/// </summary>
	public void AddIconList(string key, Texture2D tex = null)
	{
		// Only keys already added through AddAppList are accepted; unknown keys and null textures
		// are ignored.
		if (m_AppListObject == null || !m_AppListObject.ContainsKey(key)) return;
		
		GameObject item = m_AppListObject[key].gameObject;
		var appContainer = item.GetComponent<AppInfoContainer>();
		if (appContainer != null && tex != null)
		{
			// Each call gives the icon a new copy of MaterialOrigin before the texture is set,
			// rather than the original material itself.
			var mat = Instantiate(appContainer.MaterialOrigin) as Material;
			appContainer.Icon.material = mat;
			appContainer.Icon.mainTexture = tex;
			appContainer.Icon.SetDirty();
			appContainer.Icon.gameObject.SetActive(true);
		}
	}
	
	
	/// <summary>
	/// Move back to the default position.
	/// </summary>
	public void SetDefaultPosition()
	{
        gameObject.transform.localPosition = m_DefaultPosition;
    }
	
	public void ResetPosition()
	{
		// The grid is re-laid only when entries exist, but the scroll view is reset and clamped to
		// its bounds in every case.
		if (m_AppListObject != null && m_AppListObject.Count > 0)
		{
			m_ScrollGrid.ResetPosition(m_AppListObject.Values.ToList());
		}
		
		m_ScrollView.ResetPosition();
		m_ScrollView.RestrictWithinBounds(true);
	}
		
	public void ResetPositionOnResume()
	{
		// Unlike ResetPosition, this zeroes the grid's offset first and leaves the scroll view
		// alone when the list is empty.
		this.ResetGridPosition();
		
		if (m_AppListObject != null && m_AppListObject.Count > 0)
		{
			m_ScrollGrid.ResetPosition(m_AppListObject.Values.ToList());
			m_ScrollView.ResetPosition();
			m_ScrollView.RestrictWithinBounds(true);
		}
	}
	
	public void ResetGridPosition()
	{
		// Zeroing the grid's local position removes any offset it was left with.
		m_ScrollGrid.transform.localPosition = Vector3.zero;
	}
	
	void Update()
	{
	}
}
