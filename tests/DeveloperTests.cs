/*
 * Each test builds a fresh App in a using block, so it is disposed at the end of the test. It adds
 * a developer component by type name through Host.Add and drives frames with Host.Step, Host.Run
 * or Host.RunUntil. It then checks the text screen from Host.Look, static state such as
 * LODManager.currentLOD, or a private field read by reflection. Tests that catch Console output
 * swap Console.Out for a StringWriter and put it back in finally.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Obdemex.Camera;
using Obdemex.Core;
using Obdemex.General;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The developer components, each put on a new object as a developer would and run by the player.
/// </summary>
public class DeveloperTests
{
	/// <summary>
	/// Every gui label and button prints as one "[gui]" line, and deeper nodes are indented two
	/// more spaces. button#1 folds the coroutine subtree. Pressing it once turns its sign to "+"
	/// and hides Foobar3 while the thread tree stays. Pressing it again shows Foobar3 again.
	/// </summary>
	[Fact]
	public void TheProfilerShowsTheFrameCoroutineAndThreadTreesWithTimesAndFolds()
	{
		using (new App())
		{
			Host.Add("IncodeProfilerGUI");
			Host.Add("IncodeProfilerTestcase");
			// The worker times its whole section when it ends.
			Assert.True(Host.RunUntil(() => Regex.IsMatch(Host.Look(), @"\[Test Thread\] = (?!0\.0000)"), 15));
			// RunUntil gives up after 15 seconds. The lookahead (?!0\.0000) holds the wait until
			// the thread's time is nonzero, so the screen is read only after the worker has ended
			// its section.
			string screen = Host.Look();
			Assert.Matches(@"\[gui\]   label  \[_ROOT\(\d+\)_\] = 0\.0000\n\[gui\] button#1 -\n\[gui\]     label  \{Coroutine Test Foobar3\} = \d+\.\d{4} Span = \d+\.\d{4}\n\[gui\]     label  \[Test\] = \d+\.\d{4}\n", screen);
			Assert.Matches(@"\[gui\]     label  \[Test Thread\] = \d+\.\d{4}\n\[gui\]   button#\d+ -\n\[gui\]       label  \[Fine node\] = \d+\.\d{4}\n", screen);
			Host.PressGui("button#1");
			screen = Host.Look();
			Assert.Contains("[gui] button#1 +", screen);
			Assert.DoesNotContain("Coroutine Test Foobar3", screen);
			Assert.Contains("[Test Thread]", screen);
			Host.PressGui("button#1");
			Assert.Contains("Coroutine Test Foobar3", Host.Look());
		}
	}

	/// <summary>
	/// Outer and Inner are still open when the roots are read, so the single root's tree nests
	/// Outer under it and Inner under Outer. Each level is indented two spaces more, after four for
	/// the first. The sections are then ended innermost first, the reverse of the order they were
	/// started.
	/// </summary>
	[Fact]
	public void TheRootsAreTheBottomsOfTheStacksWhileSectionsAreOpen()
	{
		using (new App())
		{
			ProfileNodeRootInitializer.Initialize();
			ProfileNode outer = ProfileNode.StartProfile("Outer"), inner = ProfileNode.StartProfile("Inner");
			Assert.StartsWith("_ROOT(", Assert.Single(ProfileNode.GetAllRootNodes()).name);
			Assert.Matches(@"\[_ROOT\(\d+\)_\] = 0\.0000\n    \[Outer\] = 0\.0000\n      \[Inner\]", ProfileNode.GetAllSampledTime());
			inner.End();
			outer.End();
		}
	}

	/// <summary>
	/// Each of the five frames follows a 100 ms sleep. After them the asserts expect level 5 and
	/// five LEVEL_OF_DETAIL_UPDATED notices. Frames run without sleeps must then bring the level
	/// back to 0 within 5 seconds, with five more notices for a total of 10.
	/// </summary>
	[Fact]
	public void TheLevelOfDetailRisesInASlowStretchAndFallsBackAtFullSpeed()
	{
		using (new App())
		{
			Host.Add("NotificationManager");
			Host.Add("LODManager");
			int raised = 0;
			NotificationManager.Register(LODManager.LEVEL_OF_DETAIL_UPDATED, () => raised++);
			for (int i = 0; i < 5; i++)
			{
				Thread.Sleep(100);
				Host.Step();
			}
			Assert.Equal(5, LODManager.currentLOD);
			Assert.Equal(5, raised);
			Assert.True(Host.RunUntil(() => LODManager.currentLOD == 0, 5));
			Assert.Equal(10, raised);
		}
	}

	/// <summary>
	/// The component's output is caught for one frame only. finally restores the console even if
	/// the step throws. The checks look only for the key and for the two eid values in that order.
	/// </summary>
	[Fact]
	public void TheSceneDescriptorTestRoundTripsItsSampleScene()
	{
		using (new App())
		{
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(log);
			try
			{
				Host.Add("SceneDescriptorTestComponent");
				Host.Step();
			}
			finally { Console.SetOut(console); }
			Assert.Contains("\"key\":\"lqD\"", log.ToString());
			Assert.Matches("\"eid\":\"VgZ\".*\"eid\":\"DDD\"", log.ToString());
		}
	}

	/// <summary>
	/// The follower starts turned 90 degrees about Y and must be within one degree of GvrViewer's
	/// head pose after half a second. poseData is fetched by reflection before Destroy. After one
	/// Step, the count read 20 ms later must still be the same 100 ms after that, which shows no
	/// sampling goes on once the component is destroyed.
	/// </summary>
	[Fact]
	public void TheHeadFollowerTurnsToTheHeadPoseAndItsSamplingStopsWithIt()
	{
		using (new App())
		{
			Host.Add("GvrViewer");
			GvrHeadFollower follower = (GvrHeadFollower)Host.Add("GvrHeadFollower");
			follower.transform.rotation = Quaternion.Euler(0, 90, 0);
			Host.Run(0.5f);
			Assert.True(Quaternion.Angle(follower.transform.rotation, GvrViewer.Instance.HeadPose.Orientation) < 1);
			ICollection poses = (ICollection)typeof(GvrHeadFollower).GetField("poseData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(follower);
			UnityEngine.Object.Destroy(follower);
			Host.Step();
			Thread.Sleep(20);
			int count = poses.Count;
			Thread.Sleep(100);
			Assert.Equal(count, poses.Count);
		}
	}

	/// <summary>
	/// childprefab is a marked prefab holding a ParticleSystem. The two buttons reach
	/// ConnectNewChild and DisconnectChild through persistent listeners. After Lift, the clone has
	/// no parent and its particles have stopped, yet it stays in the world as Trail(Clone).
	/// </summary>
	[Fact]
	public void TheTangoBrushLeavesItsTrailsInTheWorld()
	{
		using (new App())
		{
			TangoBrush brush = (TangoBrush)Host.Add("TangoBrush");
			GameObject trail = new GameObject("Trail");
			trail.AddComponent<ParticleSystem>();
			brush.childprefab = SceneManager.MarkAsPrefab(trail);
			new GameObject("Paint").AddComponent<Button>().onClick.AddPersistentListener(brush, "ConnectNewChild");
			new GameObject("Lift").AddComponent<Button>().onClick.AddPersistentListener(brush, "DisconnectChild");
			Host.Click("Paint");
			Transform child = brush.transform.GetChild(0);
			Assert.True(child.gameObject.activeSelf);
			Host.Click("Lift");
			Assert.Null(child.parent);
			Assert.False(child.GetComponent<ParticleSystem>().isPlaying);
			Assert.Contains("Trail(Clone)", Host.Look());
		}
	}

	/// <summary>
	/// Runs once with the live time longer than the dead time and once the other way round. Unity's
	/// == reports a destroyed object as null, so the first mesh is checked with == null rather than
	/// Assert.Null. One second after the first Step, exactly one TangoDynamicMesh must remain.
	/// </summary>
	[Theory]
	[InlineData(0.3f, 0.1f)]
	[InlineData(0.1f, 0.5f)]
	public void TheRollingMeshReplacesItsLiveMeshAndDropsTheDeadOne(float liveTime, float deadTime)
	{
		using (new App())
		{
			RollingDynamicMesh rolling = (RollingDynamicMesh)Host.Add("RollingDynamicMesh");
			rolling.meshPrefab = SceneManager.MarkAsPrefab(new GameObject("Mesh").AddComponent<TangoDynamicMesh>());
			rolling.liveTime = liveTime;
			rolling.deadTime = deadTime;
			Host.Step();
			TangoDynamicMesh first = UnityEngine.Object.FindObjectOfType<TangoDynamicMesh>();
			Host.Run(1);
			Assert.True(first == null);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<TangoDynamicMesh>());
			// The live mesh and at most one dead one are left.
			Assert.True(Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "Mesh(Clone)").Length <= 2);
		}
	}

	/// <summary>
	/// One drag with a delta of 30 pixels along x must turn the target to 30 degrees about its
	/// local y, checked to one decimal.
	/// </summary>
	[Fact]
	public void TheQuickDragThingTurnsItsTargets()
	{
		using (new App())
		{
			QuickDragThing drag = (QuickDragThing)Host.Add("QuickDragThing");
			Transform target = new GameObject("Target").transform;
			drag.targets = new[] { target };
			drag.OnDrag(new PointerEventData { delta = new Vector2(30, 0) });
			Assert.Equal(30, target.localEulerAngles.y, 1);
		}
	}

	/// <summary>
	/// Each Right click calls X with 0.5, and two of them are expected to put the object at x = 1
	/// to three decimals. ToggleOff, called with true, must leave the object inactive.
	/// </summary>
	[Fact]
	public void TheQuickTransformWrapperMovesAndHidesItsObject()
	{
		using (new App())
		{
			QuickTransformWrapper wrapper = (QuickTransformWrapper)Host.Add("QuickTransformWrapper");
			new GameObject("Right").AddComponent<Button>().onClick.AddPersistentListener(wrapper, "X", 0.5f);
			new GameObject("Hide").AddComponent<Button>().onClick.AddPersistentListener(wrapper, "ToggleOff", true);
			Host.Click("Right");
			Host.Click("Right");
			Assert.Equal(1, wrapper.transform.position.x, 3);
			Host.Click("Hide");
			Assert.False(wrapper.gameObject.activeSelf);
		}
	}
}
