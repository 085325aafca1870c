/*
 * Exercises the profiler in three ways: nested calls timed every frame on the main thread, a
 * coroutine paused around each yield, and a worker thread that opens its own root and a repeated
 * inner node.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.Threading;
using Obdemex.General;

namespace Obdemex.Core {
	public class IncodeProfilerTestcase : MonoBehaviour {

		// Use this for initialization
		void Start () {

			StartCoroutine (Foobar3 ());

			Thread nonMainThread = new Thread ( () => {
				// Runs on the worker itself, because nodes are stacked separately for each thread.
				ProfileNodeRootInitializer.Initialize();
				ProfileNode thread = ProfileNode.StartProfile("Test Thread");
				
				for (int i = 0; i < 50; i++) {
					// The name and call site are the same on each pass, so the one node is reused
					// and its time adds up over all 50 passes.
					ProfileNode node = ProfileNode.StartProfile("Fine node");
					Thread.Sleep (100);
					Foobar2 ();
					node.End();
				}
				Foobar();
				LogUtility.D("Test thread end!");
				thread.End();
			});

			nonMainThread.Start ();
		}
		
		// Update is called once per frame
		void Update () {

			ProfileNode total = ProfileNode.StartProfile ("Test");
			Foobar ();
			Foobar2 ();

			total.End ();
		}

		IEnumerator Foobar3() {
			ProfileNode profile = ProfileNode.StartCoroutineProfile ("Coroutine Test Foobar3");

			int i = 100;
			while (i > 0) {
				Thread.Sleep(10);
				i--;

				// Ending the node before the yield keeps the frames in between out of its total,
				// while its span still covers them.
				profile.PauseBeforeYield();
				yield return null;
				profile.ResumeAfterYield();
			}

			profile.EndCoroutine ();
		}

		void Foobar() {
			ProfileNode profile = ProfileNode.StartProfile ("Test Foobar");
			Thread.Sleep (10);
			profile.End ();
		}

		void Foobar2() {
			ProfileNode profile = ProfileNode.StartProfile ("Test Foobar2");
			Thread.Sleep (5);
			Foobar21 ();
			profile.End ();
		}

		void Foobar21() {
			ProfileNode profile = ProfileNode.StartProfile ("Test Foobar21");
			Thread.Sleep (5);
			profile.End ();
		}
	}
}
