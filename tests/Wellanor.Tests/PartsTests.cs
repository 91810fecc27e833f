/*
 * Unit tests for the parts that the phone app's and the game's normal runs never reach: the
 * azimuthal projection, the deflate, deep-copy and thread-pool helpers, the touch grid, the
 * wire-frame and render-order components, message replacement, drag messages, both sensor rings
 * and the UDP testers. Each test builds its GameObjects and changes them inside Host.OnLoop calls.
 * It feeds input as typed Device commands through Frames and reads results back through OnLoop. A
 * finally block then releases any touch, puts back shared state such as the console writer or the
 * gyro, and destroys everything the test created so that later tests start from the same scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Wellanor.Client.Test;
using Wellanor.Client.UI;
using Wellanor.Util;
using Xunit;
using Object = UnityEngine.Object;

namespace Wellanor.Tests
{
	/// <summary>
	/// The first commit's parts that neither program's main path reaches, each driven as a scene would drive it.
	/// </summary>
	public class PartsTests
	{
		/// <summary>
		/// Serializable, so DeepCopyUtil.Copy can take it. The copy test checks that both the
		/// object and its list come back as new instances.
		/// </summary>
		[Serializable]
		private class Saved
		{
			public List<int> scores = new List<int>();
		}

		/// <summary>
		/// Counts the drag and drag-end messages that reach its GameObject. drags only counts those
		/// from a component whose GameObject is named AppItem_Drag, because a Component's name is
		/// its GameObject's name.
		/// </summary>
		public class DragRecorder : MonoBehaviour
		{
			/// <summary>
			/// Volatile because the counts are written on the loop and read by Host.WaitUntil and
			/// the asserts on the test thread.
			/// </summary>
			public volatile int drags, ends;
			void OnDrag(UIButtonDragMessage info) { if (info.name == "AppItem_Drag") drags++; }
			void OnDragEnd(UIButtonDragMessage info) { ends++; }
		}

		/// <summary>
		/// Returns r as soon as Host.OnLoop returns, so it relies on the call having run f by then.
		/// Otherwise the default of T comes back.
		/// </summary>
		private static T OnLoop<T>(Func<T> f) { T r = default(T); Host.OnLoop(() => r = f()); return r; }

		/// <summary>
		/// Gives each command its own Host.OnLoop call, so every command lands in a separate pass.
		/// The trailing empty call gives the last command one more pass before the caller reads
		/// anything.
		/// </summary>
		private static void Frames(params string[] commands)
		{
			foreach (string c in commands) Host.OnLoop(() => Device.Command(c));
			Host.OnLoop(() => { });
		}

		/// <summary>
		/// Skips nulls, so a test whose setup stopped part-way, or whose optional objects were
		/// never created, can pass all its fields.
		/// </summary>
		private static void Destroy(params Object[] objects)
		{
			Host.OnLoop(() => { foreach (Object o in objects) if (o != null) Object.Destroy(o); });
		}

		private static void Near(Vector3 expected, Vector3 actual)
		{
			// Fails when the two points are 0.001 or more apart. Vector2 arguments widen to
			// Vector3 with z 0.
			Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
		}

		[Fact]
		public void AzimuthalProjectionGivesDistanceAndDirectionFromTheCentre()
		{
			// The test reads x as longitude and y as latitude in degrees. The projected length is
			// the arc in radians, so the 45 degrees between latitude 45 and the equator gives π/4.
			AzimuthalProjection projection = new AzimuthalProjection(new Vector2(0, 45));
			// due south, 45 degrees of arc to the equator
			Vector2 south = projection.GetProjection(new Vector2(0, 0));
			Near(new Vector2(0, -Mathf.PI / 4), south);
			// 90 degrees east on the same parallel: 60 degrees of arc, at a bearing of atan2(cos 45, sin 45 sin 45) from north
			Vector2 east = projection.GetProjection(new Vector2(90, 45));
			// sqrt(0.5) is cos 45 and 0.5 is sin 45 × sin 45, so the bearing is about 54.7 degrees
			// east of north. The arc follows from cos c = sin²45 + cos²45·cos 90 = 0.5, so c =
			// π/3.
			float bearing = (float)Math.Atan2(Math.Sqrt(0.5), 0.5);
			Near(new Vector2(Mathf.Sin(bearing), Mathf.Cos(bearing)) * (Mathf.PI / 3), east);

			List<Vector2> mapped = projection.GetProjections(new List<Vector2> { new Vector2(0, 0), new Vector2(90, 45) });
			Assert.Equal(new[] { south, east }, mapped);
			// An empty input list gives null, not an empty list.
			Assert.Null(projection.GetProjections(new List<Vector2>()));
			// the centre itself is the origin
			Assert.Equal(Vector2.zero, new AzimuthalProjection(Vector2.zero).GetProjection(Vector2.zero));
		}

		[Fact]
		public void UtilitiesDeflateDeepCopyAndRunOnThePool()
		{
			// 200 copies of a 13-byte command make 2600 bytes, so the compressed form must be
			// under 650 bytes.
			byte[] raw = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("accel 0 0 -1;", 200)));
			byte[] deflated = DeflateUtil.Compress(ref raw);
			Assert.True(deflated.Length < raw.Length / 4);
			Assert.Equal(raw, DeflateUtil.Decompress(ref deflated));

			Saved saved = new Saved { scores = { 1, 2, 3 } };
			Saved copy = DeepCopyUtil.Copy(saved);
			Assert.NotSame(saved, copy);
			Assert.NotSame(saved.scores, copy.scores);
			copy.scores.Add(4);
			Assert.Equal(new[] { 1, 2, 3 }, saved.scores);

			// a throwing action does not end the process, and the next one still runs on the pool
			ThreadUtil.RunAsyncRambda(() => { throw new InvalidOperationException("thrown on the pool"); });
			bool? onPool = null;
			ManualResetEventSlim ran = new ManualResetEventSlim();
			// onPool starts as null, so Assert.True fails unless the action really ran and stored
			// the thread's flag.
			ThreadUtil.RunAsyncRambda(() => { onPool = Thread.CurrentThread.IsThreadPoolThread; ran.Set(); });
			// The wait gives up after 5 seconds and then returns false.
			Assert.True(ran.Wait(5000));
			Assert.True(onPool);
		}

		[Fact]
		public void TouchGridPushesTheGridWhereEachTouchIs()
		{
			VectorGrid grid = null;
			Camera camera = null;
			Host.OnLoop(() =>
			{
				// An orthographic camera has a size of 5 unless it is changed, so it sees 5 units
				// above and below its centre at (1, 2).
				camera = new GameObject("GridCamera", typeof(Camera)).GetComponent<Camera>();
				camera.orthographic = true;
				camera.transform.position = new Vector3(1, 2, -10);
				GameObject go = new GameObject("Grid", typeof(VectorGrid));
				// The grid lies at z 3, which is where the expected force positions lie.
				go.transform.position = new Vector3(0, 0, 3);
				grid = go.GetComponent<VectorGrid>();
				// The 3 and 2 are the explosion force and radius the grid is wired with. The first
				// touch's force is expected to be a tenth of that, 0.3, with radius 2.
				WellanorApp.Wire(go.AddComponent<TouchGrid>(), "CameraRaycast", camera, "m_ExplosiveForce", 3f, "m_ForceRadius", 2f);
			});
			try
			{
				// an orthographic camera of size 5: a point a quarter in from the top right corner is half way out
				float w = UnityEngine.Screen.width, h = UnityEngine.Screen.height;
				Frames("touch " + w * 3 / 4 + " " + h * 3 / 4);
				VectorGrid.Force first = OnLoop(() => grid.forces.Last());
				// Three quarters across the screen is half way from the centre to the edge. That
				// gives y = 2 + 5 × 0.5 = 4.5 and x = 1 + 5 × (w/h) × 0.5.
				Near(new Vector3(1 + 2.5f * w / h, 4.5f, 3), first.position);
				Assert.Equal(new object[] { 0.3f, 2f, true, Color.blue }, new object[] { first.force, first.radius, first.hasColor, first.color });

				Frames("touch " + w / 4 + " " + h / 2);
				// A quarter across and half way up: x = 1 − 2.5 × w/h and y stays at the camera's
				// 2.
				Near(new Vector3(1 - 2.5f * w / h, 2, 3), OnLoop(() => grid.forces.Last().position));

				// the frame the finger lifts still pushes; after it nothing does
				Frames("release");
				// Clearing after the release frame leaves only what the following empty frames
				// add, which must be nothing.
				Host.OnLoop(() => grid.forces.Clear());
				Frames();
				Assert.Equal(0, OnLoop(() => grid.forces.Count));
			}
			finally
			{
				// Releases the touch so that a failed assert does not leave a finger down for
				// later tests.
				Device.Command("release");
				Destroy(grid.gameObject, camera.gameObject);
			}
		}

		[Fact]
		public void WireFrameChangesTheTopologyAndRenderOrderTheSortingOrder()
		{
			GameObject floor = null;
			Host.OnLoop(() =>
			{
				floor = new GameObject("Floor", typeof(MeshFilter), typeof(MeshRenderer));
				// Two triangles sharing the edge between vertices 1 and 2.
				floor.GetComponent<MeshFilter>().mesh.SetIndices(new[] { 0, 1, 2, 2, 1, 3 }, MeshTopology.Triangles, 0);
				floor.AddComponent<WireFrame>().MeshTopologyType = MeshTopology.Lines;
				floor.AddComponent<RenderOrder>().renderOrder = 7;
			});
			Mesh mesh = OnLoop(() => floor.GetComponent<MeshFilter>().mesh);
			Assert.Equal(MeshTopology.Lines, mesh.GetTopology(0));
			Assert.Equal(7, floor.GetComponent<MeshRenderer>().sortingOrder);

			// Reset must bring back both the triangle topology and the same six indices on the
			// same mesh object.
			Host.OnLoop(() => floor.GetComponent<WireFrame>().Reset());
			Assert.Equal(MeshTopology.Triangles, mesh.GetTopology(0));
			Assert.Equal(new[] { 0, 1, 2, 2, 1, 3 }, mesh.GetIndices(0));
			Destroy(floor);
		}

		[Fact]
		public void ReplaceMessageShowsTheMessageOfItsKeyOnce()
		{
			GameObject created = null, known = null, unknown = null;
			StringWriter log = new StringWriter();
			Host.OnLoop(() =>
			{
				// Creates a MessageManager only if none exists. created stays null otherwise, so
				// the finally block destroys only what this test made.
				if (MessageManager.Instance == null) created = new GameObject("MessageManager", typeof(MessageManager));
				Func<string, GameObject> label = key =>
				{
					GameObject go = new GameObject("Label_" + key);
					// The labels start inactive, so ReplaceMessage gets its key before Unity runs
					// anything on it. Activation then triggers the replacement.
					go.SetActive(false);
					go.AddComponent<UILabel>().text = "placeholder";
					go.AddComponent<ReplaceMessage>().m_KeyString = key;
					return go;
				};
				known = label("MSG_QUIT_TITLE");
				unknown = label("NO_SUCH_KEY");
				known.SetActive(true);
				// The console is redirected only while the unknown label activates, so the log
				// holds just its error line.
				TextWriter console = Console.Out;
				Console.SetOut(log);
				try { unknown.SetActive(true); }
				finally { Console.SetOut(console); }
			});
			try
			{
				// The title can come out in English or Japanese, depending on the system language
				// the manager loaded.
				Assert.Contains(known.GetComponent<UILabel>().text, new[] { "Quit", "終了" });
				// An unknown key empties the label and prints an error naming the key.
				Assert.Equal("", unknown.GetComponent<UILabel>().text);
				Assert.Contains("ERROR", log.ToString());
				Assert.Contains("NO_SUCH_KEY", log.ToString());

				// After the text is changed and the label is re-enabled, the text stays "changed",
				// so the replacement does not run on later activations.
				string again = OnLoop(() =>
				{
					known.GetComponent<UILabel>().text = "changed";
					known.SetActive(false);
					known.SetActive(true);
					return known.GetComponent<UILabel>().text;
				});
				Assert.Equal("changed", again);
			}
			finally { Destroy(known, unknown, created); }
		}

		[Fact]
		public void UIButtonDragMessageSendsTheDragThatStartsOnTheItem()
		{
			GameObject ui = null, item = null;
			DragRecorder target = null;
			UIButtonDragMessage drag = null;
			Host.OnLoop(() =>
			{
				// without the phone app, a UI root with just its camera (UIManager's Start would want the app's screens)
				if (UIManager.Instance == null)
				{
					// Built inactive so all of its components are in place before any of them run.
					// ui stays null when a UIManager already exists, and that one is left alone.
					ui = new GameObject("UI Root");
					ui.SetActive(false);
					GameObject camera = new GameObject("Camera", typeof(Camera), typeof(UICamera));
					camera.transform.SetParent(ui.transform, false);
					WellanorApp.Wire(ui.AddComponent<UIManager>(), "m_UICamera", camera.GetComponent<UICamera>()).enabled = false;
					ui.SetActive(true);
				}
				// the item's collider, 10 in front of the UI camera under the screen point (200, 300)
				Ray ray = UIManager.Instance.UICam.camera.ScreenPointToRay(new Vector3(200, 300, 0));
				item = new GameObject("AppItem_Drag", typeof(BoxCollider));
				item.transform.position = ray.GetPoint(10);
				target = new GameObject("DragTarget").AddComponent<DragRecorder>();
				drag = item.AddComponent<UIButtonDragMessage>();
				drag.m_Target = target.gameObject;
			});
			try
			{
				Frames("touch 200 300", "touch 204 304", "touch 210 310", "touch 216 316", "release");
				Host.WaitUntil(() => target.ends == 1);
				// The four touch frames starting on the item must produce two drag messages.
				// LastPos must hold the last touched point, (216, 316).
				Assert.Equal(2, target.drags);
				Assert.Equal(new Vector2(216, 316), drag.LastPos);

				// a drag that starts elsewhere neither drags nor ends on the item
				Frames("touch 600 1100", "touch 604 1104", "touch 610 1110", "release");
				Frames();
				// A drag starting away from the item leaves both counts as they were.
				Assert.Equal(new[] { 2, 1 }, new[] { target.drags, target.ends });
			}
			finally
			{
				Device.Command("release");
				Destroy(item, target.gameObject, ui);
			}
		}

		[Theory]
		[InlineData(typeof(UI_SensorRing))]
		[InlineData(typeof(UI_SensorRing3D))]
		public void SensorRingOpensFollowsTheGyroAndCloses(Type type)
		{
			UIControllerBase ring = null;
			GameObject[] parts = null;
			bool opened = false, closed = false;
			Host.OnLoop(() =>
			{
				GameObject go = new GameObject(type.Name);
				go.SetActive(false);
				// Added to an inactive GameObject so every part is wired before the ring starts.
				ring = (UIControllerBase)go.AddComponent(type);
				string[] names = { "m_Sphere", "m_OrbitLine", "m_SatelliteAxis", "m_Satellite", "m_OuterRing" };
				parts = new GameObject[names.Length];
				for (int i = 0; i < names.Length; i++)
				{
					parts[i] = new GameObject(names[i], typeof(UISprite));
					// the satellite turns on its axis
					parts[i].transform.SetParent(i == 3 ? parts[2].transform : go.transform, false);
					// UI_SensorRing takes a UISprite for every part except m_SatelliteAxis, index
					// 2. UI_SensorRing3D takes the GameObjects themselves.
					WellanorApp.Wire(ring, names[i], ring is UI_SensorRing && i != 2 ? parts[i].GetComponent<UISprite>() : (object)parts[i]);
				}
				if (ring is UI_SensorRing3D)
					WellanorApp.Wire(ring, "m_uiRender", new RenderTexture(256, 256, 24), "m_renderCamera", go.AddComponent<Camera>());
				// The attitude is set before activation, and the outer ring's rotation is expected
				// to follow it.
				UnityEngine.Input.gyro.attitude = Quaternion.Euler(10, 20, 30);
				go.SetActive(true);
			});
			try
			{
				bool[] beforeOpen = OnLoop(() =>
				{
					ring.Open(ok => opened = ok);
					// Right after Open is called, the satellite must be inactive and the sphere
					// scaled to zero, which shows that opening animates from nothing.
					return new[] { parts[3].activeSelf, parts[0].transform.localScale == Vector3.zero };
				});
				Assert.Equal(new[] { false, true }, beforeOpen);
				Host.WaitUntil(() => opened);
				Assert.True(OnLoop(() => parts[3].activeInHierarchy));
				foreach (int i in new[] { 0, 1, 4 }) Assert.Equal(Vector3.one, parts[i].transform.localScale);
				// Once opened, the outer ring's rotation matches the gyro attitude of (10, 20,
				// 30).
				Near(new Vector3(10, 20, 30), parts[4].transform.rotation.eulerAngles);

				Host.OnLoop(() => UnityEngine.Input.gyro.attitude = Quaternion.Euler(-40, 5, 90));
				// eulerAngles reports angles from 0 to 360, so the −40 set on x reads back as 320.
				Near(new Vector3(320, 5, 90), OnLoop(() => parts[4].transform.rotation.eulerAngles));

				Host.OnLoop(() => ring.Close(ok => closed = ok));
				Host.WaitUntil(() => closed);
				Assert.False(OnLoop(() => parts[3].activeInHierarchy));
				Assert.Equal(Vector3.zero, parts[0].transform.localScale);
				// Only UI_SensorRing fades the satellite sprite to alpha 0 on close.
				if (ring is UI_SensorRing) Assert.Equal(0f, parts[3].GetComponent<UISprite>().color.a);
			}
			finally
			{
				// Puts the gyro back to identity so later tests do not inherit the rotation.
				UnityEngine.Input.gyro.attitude = Quaternion.identity;
				Destroy(ring.gameObject);
			}
		}

		[Fact]
		public void UDPSendTesterReachesUDPReceiveTester()
		{
			GameObject receiver = null, sender = null;
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(log);
			// the console's writer locks itself while it writes
			Func<string, bool> printed = line => { lock (Console.Out) return log.ToString().Contains(line); };
			try
			{
				Host.OnLoop(() =>
				{
					// Turns Wi-Fi on before the testers start. The wait then needs the receiver's
					// "RECV 54" line, and the sender must report the loopback address as its
					// network.
					Device.wifi = true;
					receiver = new GameObject("UDPReceiveTester", typeof(UDPReceiveTester));
					sender = new GameObject("UDPSendTester", typeof(UDPSendTester));
				});
				Host.WaitUntil(() => printed("[TEST] RECV 54"));
				Assert.True(printed("[TEST] Wi-Fi Network is found : 127.0.0.1"));
			}
			finally
			{
				Console.SetOut(console);
				Destroy(sender, receiver);
			}
		}
	}
}
