/*
 * Spawns falling "BloomingSnowEffect" objects under this object while the service is enabled,
 * keeping at most two counted at once. StartService destroys leftover AutoDestroy children, zeroes
 * the shared count and starts the CreateEffect coroutine. StopService clears the enabled flag and
 * stops that coroutine. Each spawn raises the count, and its AutoDestroy pre-destroy hook lowers
 * it again, which frees a slot for the next spawn.
 */
using UnityEngine;
using System.Collections;
using Wellanor;
using Wellanor.Client;
using Wellanor.Client.UI;

namespace Wellanor.Client.UI.Service
{
	public class UIConnectedEffectService : ServiceBase
	{
	    /// <summary>
	    /// The instance count.
	    /// </summary>
	    [SerializeField]
	    private static volatile int instanceCount = 0;
	
	    /// <summary>
	    /// Increase instance count.
	    /// </summary>
	    public static void Increase()
	    {
	        instanceCount++;
	    }
	
	    /// <summary>
	    /// Decrease instance count.
	    /// </summary>
	    public static void Decrease()
	    {
	        instanceCount--;
	        // The count is clamped at zero, so decreases that arrive after StartService reset it
	        // cannot push it negative.
	        instanceCount = instanceCount < 0 ? 0 : instanceCount;
	    }
	
		void Start () 
		{
		}
		
		public override void StartService()
		{
	        // Here the count is reset before the leftover effects are destroyed.
	        instanceCount = 0;
			var smokes = gameObject.GetComponentsInChildren<AutoDestroy>();
			if (smokes.Length > 0)
			{
			    foreach (var smk in smokes)
			    {
			        Destroy(smk.gameObject);
			    }
			}
			
	        isServiceEnabled = true;
			// The coroutine is started by name so that StopService can stop it with the same
			// string.
			StartCoroutine("CreateEffect");
		}
		
		public override void StopService()
		{
	        isServiceEnabled = false;
			StopCoroutine("CreateEffect");
		}
		
		
		
	    /// <summary>
	    /// Coroutine CreateEffect.
	    /// </summary>
	    IEnumerator CreateEffect()
	    {
	        while (isServiceEnabled)
	        {
	            // With fewer than two counted, a new effect spawns; otherwise this pass only
	            // waits.
	            if (instanceCount < 2)
	            {
	                var go = Instantiate(Resources.Load("BloomingSnowEffect")) as GameObject;
	                go.transform.parent = gameObject.transform;
	                go.transform.rotation = Quaternion.identity;
	                float random = Random.Range(0.6f, 0.9f);
	                go.transform.localScale = Vector3.one * random;
	                // The effect starts 700 units up at a random x between -400 and 400. It falls
	                // straight down to -1200, keeping its x and z, over 3.5 to 5 seconds.
	                go.transform.localPosition = new Vector3(Random.Range(-400f, 400f), 700.0f, 0.0f);
	                Vector3 moveTo = new Vector3(go.transform.localPosition.x, -1200.0f, go.transform.localPosition.z);
	                var ad = go.GetComponent<AutoDestroy>();
	                if (ad != null)
	                {
	                    // An effect without AutoDestroy never lowers the count, so its slot stays
	                    // taken until StartService resets the count.
	                    ad.onPreDestroy += delegate {
	                        Decrease();
	                    };
	                }
	                iTween.MoveTo(go, iTween.Hash(
	                    "position", moveTo, "islocal", true, "time", Random.Range(3.5f, 5.0f), "easetype", iTween.EaseType.linear,
	                    "oncomplete", (System.Action)delegate {
	                    }));
	                Increase();
	            }
	            // Waits 1.5 to 4 seconds between checks, so spawns stay spaced out even when slots
	            // are free.
	            yield return new WaitForSeconds(Random.Range(1.5f, 4f));
	        }
	    }
	
	}
}
