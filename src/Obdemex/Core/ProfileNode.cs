/*
 * Hierarchical timing profiler kept per thread, in which a static map gives each managed thread id
 * a stack of open nodes. StartProfile reuses the top node's child with the same name and calling
 * file and line, or creates one under it. It then pushes the node and stamps the start tick, and
 * End pops it and adds the elapsed ticks to its total. Repeated calls from one place therefore add
 * up in one entry. The bottom of each stack serves as the root for reports.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Obdemex.General;

using StackFrame = System.Diagnostics.StackFrame;

namespace Obdemex.Core
{
	public class ProfileNode {
		public static ProfileNode StartProfile(string name) {
			ProfileNode node = _MakeProfileNode(name);

			node.Start();
			return node;
		}
			
		public static ProfileNode StartProfiler(string name) {
			return StartProfile(name);
		}

		public static ProfileNode StartCoroutineProfile(string name) {
			ProfileNode node = _MakeProfileNode(name);

			node.StartCoroutine();
			return node;
		}

		public static ProfileNode StartCoroutineProfiler(string name) {
			return StartCoroutineProfile (name);
		}

		/// <summary>
		/// Frame 0 is this method and frame 1 is the public starter, so frame 2 is the code that
		/// called StartProfile or StartCoroutineProfile. The name plus that file and line identify
		/// a node among its parent's children.
		/// </summary>
		public static ProfileNode _MakeProfileNode(string name) {
			ProfileNode retNode = null;
			Thread currentThread = Thread.CurrentThread;

			lock (mutex) {
				if (allCurrentProfileNode.ContainsKey(currentThread.ManagedThreadId)) {
					Stack<ProfileNode> stack = allCurrentProfileNode[currentThread.ManagedThreadId];
					if (stack.Count > 0) {
						ProfileNode currentNode = stack.Peek ();
						StackFrame callingStackFrame = new StackFrame(2, true);

						retNode = currentNode.HasChild(name, callingStackFrame);
					}
				}
			}

			// With no open node on this thread, or no matching child, the constructor attaches a
			// new node under the current top, if there is one.
			if(retNode == null) {
				retNode = new ProfileNode(name, new StackFrame(2, true)); // Always look up 2, past the public starter, for the real calling frame
			}

			return retNode;
		}

		/// <summary>
		/// Started but not ended here, so it stays at the bottom of the thread's stack; on thread 7
		/// it is named _ROOT(7)_. Frame 1 is used because the caller is one level up.
		/// </summary>
		public static ProfileNode MakeThreadRoot() {
			int tid = Thread.CurrentThread.ManagedThreadId;

			ProfileNode rootNode = new ProfileNode("_ROOT(" + tid.ToString() + ")_", new StackFrame(1, true));
			rootNode.Start ();

			return rootNode;
		}

		/// <summary>
		/// Uses the same rule HasChild uses to match: name plus recorded file and line, ignoring
		/// timing and parent.
		/// </summary>
		public override bool Equals (object obj) {
			if (obj == null)
				return false;

			if (obj.GetType () != this.GetType ())
				return false;
			
			ProfileNode other = (ProfileNode)obj;

			if (this.stackFrame.GetFileName() == other.stackFrame.GetFileName() &&
			   this.stackFrame.GetFileLineNumber() == other.stackFrame.GetFileLineNumber() &&
			   this.name == other.name
			) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only links the node. The parent is whatever is on top of this thread's stack now, and
		/// nestCount is one more than the parent's, or 0 with no parent. The stack is created on
		/// first use, and nothing is pushed until Start.
		/// </summary>
		private ProfileNode(string name, StackFrame callingStackFrame) {
			hostingThread = Thread.CurrentThread.ManagedThreadId;
			stackFrame = callingStackFrame;
			this.name = name;
			this.children = new HashSet<ProfileNode>();

			lock (mutex) {
				ProfileNode currentNode = null;
				Stack<ProfileNode> stack = null;

				if (allCurrentProfileNode.ContainsKey(hostingThread)) {
					stack = allCurrentProfileNode [hostingThread];
					if (stack.Count > 0) {
						currentNode = stack.Peek ();
					}
				} 

				// if there's current less nested node
				if (currentNode != null) {
					nestCount = currentNode.nestCount + 1;
				} else {
					nestCount = 0;
				}

				// link self and parent
				if (currentNode != null && !currentNode.children.Contains (this)) {
					currentNode.AddChild (this);
				}

				parent = currentNode;

				// Init allCurrentProfileNode
				if (stack == null) {
					stack = new Stack<ProfileNode> ();
					allCurrentProfileNode[hostingThread] = stack;
				}
			}

			// init timer
			accumTime = 0;
			initTick = 0;
			destroyTick = 0;
			accumTick = 0;

			// for coroutine init timer
			coroutineInitTick = 0;
			coroutineDestroyTick = 0;

			// others
			isCoroutineNode = false;
			isFolded = false;
		}

		/// <summary>
		/// Pushes onto the stack of the thread that constructed the node, and End pops from that
		/// same stack.
		/// </summary>
		private void Start() {
			allCurrentProfileNode [hostingThread].Push (this);
			initTick = DateTime.Now.Ticks;
		}

		private void StartCoroutine() {
			Start ();

			// Set only here and not in ResumeAfterYield, so the span counts from the first start.
			coroutineInitTick = initTick;
			isCoroutineNode = true;
		}

		private ProfileNode HasChild(string name, StackFrame callingStackFrame) {
			foreach (ProfileNode node in children) {
				if (node.name == name
					&& node.stackFrame.GetFileLineNumber () == callingStackFrame.GetFileLineNumber ()
					&& node.stackFrame.GetFileName () == callingStackFrame.GetFileName ()
				) {
					return node;
				}
			}
			return null;
		}

		private void AddChild(ProfileNode node) {
			LogUtility.D ("AddChild, parent=" + this.name + ", child=" + node.name);
			children.Add (node);
		}

		public void ResumeAfterYield() {
			Start ();
		}

		public double PauseBeforeYield() {
			return End();
		}

		/// <summary>
		/// A mismatched top is logged but stays popped. Ticks are 100 ns, so a start of 1,000,000
		/// and an end of 1,500,000 add 500,000 ticks, or 0.05 s, to the total.
		/// </summary>
		public double End() {
			ProfileNode top = allCurrentProfileNode [hostingThread].Pop ();
			if (top != this) {
				Debug.LogError ("NOT IDENTICAL, CORRUPTED STACK? TOP=" + top.name + " but THIS=" + this.name);
			}

			destroyTick = DateTime.Now.Ticks;

			// accumulate ticks
			accumTick += destroyTick - initTick;

			TimeSpan elapse = new TimeSpan (accumTick);
			accumTime = elapse.TotalSeconds;
			return accumTime;
		}

		public double EndCoroutine() {
			End ();

			coroutineDestroyTick = destroyTick;

			return GetCoroutineSpan();
		}

		/// <summary>
		/// Returns -1 until EndCoroutine has set the end tick, because the difference is not
		/// positive before then.
		/// </summary>
		public double GetCoroutineSpan() {
			
			long spanTick = coroutineDestroyTick - coroutineInitTick;
			if (spanTick > 0) {
				TimeSpan span = new TimeSpan (spanTick);
				return span.TotalSeconds;
			}
			return -1;
		}

		/// <summary>
		/// Clears the times for this node and its subtree; the coroutine span ticks and the thread
		/// stacks are left as they are.
		/// </summary>
		public void Reset() {
			accumTime = 0;
			initTick = 0;
			destroyTick = 0;
			accumTick = 0;

			foreach (ProfileNode node in children) {
				node.Reset ();
			}
		}

		/// <summary>
		/// Appends to msg in pre-order and returns it. At nestCount 2, four indent spaces follow
		/// the leading two, giving "      [Draw] = 0.0500"; coroutine nodes use braces and add
		/// their span.
		/// </summary>
		public string GetSampledTime(bool recursive, ref string msg) {
			LogUtility.D ("Indent: " + nestCount);
			string strIndent = string.Empty;
			for (int indent = 0; indent < nestCount; indent++) {
				strIndent += "  ";
			}

			string timeMsg;
			if (isCoroutineNode) {
				timeMsg = "  " + strIndent 
					+ "{" + name + "} = " + accumTime.ToString ("0.0000") 
					+ " Span = " + GetCoroutineSpan ().ToString ("0.0000") 
					+ "\n";
			} else {
				timeMsg = "  " + strIndent + "[" + name + "] = " + accumTime.ToString ("0.0000") + "\n";
			}

			msg += timeMsg;

			if (recursive) {
				foreach (ProfileNode node in children) {
					node.GetSampledTime(recursive, ref msg);
				}
			}

			return msg;
		}

		public string GetUnindentedSampledTime() {
			string timeMsg;
			if (isCoroutineNode) {
				timeMsg = " {" + name + "} = " + accumTime.ToString ("0.0000") 
					+ " Span = " + GetCoroutineSpan ().ToString ("0.0000") 
					+ "\n";
			} else {
				timeMsg = " [" + name + "] = " + accumTime.ToString ("0.0000") + "\n";
			}

			return timeMsg;
		}

		/// <summary>
		/// Stack.ToArray lists the top first, so the last entry is the bottom of the thread's
		/// stack: its root, however many nodes are open above it.
		/// </summary>
		public static List<ProfileNode> GetAllRootNodes() {
			List<ProfileNode> list = new List<ProfileNode>();

			foreach (Stack<ProfileNode> stack in allCurrentProfileNode.Values) {
				if (stack.Count > 0) {
					ProfileNode[] nodes = stack.ToArray ();
					list.Add (nodes[nodes.Length - 1]);
				}
			}
			return list;
		}

		/// <summary>
		/// Emits one block per thread whose stack is non-empty, each holding the whole subtree of
		/// the bottom of its stack.
		/// </summary>
		public static string GetAllSampledTime() {
			string msg = string.Empty;
			foreach (KeyValuePair<int, Stack<ProfileNode>> kvp in allCurrentProfileNode) {
				int tid = kvp.Key;
				Stack<ProfileNode> stack = kvp.Value;
				if (stack.Count == 0) {
					continue;
				}
				ProfileNode[] nodes = stack.ToArray ();
				string notes = "=== THREAD: "+ tid.ToString() +" ===\n";
				// notes starts with the thread header, and the recursive call appends the tree to
				// it.
				nodes [nodes.Length - 1].GetSampledTime (true, ref notes);
				msg += notes;
			}
			return msg;
		}

		public double GetAccumTime() {
			return accumTime;
		}

		/// <summary>
		/// Each stack stays in the map once it has been created.
		/// </summary>
		private static Dictionary<int, Stack<ProfileNode>> allCurrentProfileNode = new Dictionary<int, Stack<ProfileNode>>();
		/// <summary>
		/// Guards the lookup in _MakeProfileNode and the linking in the constructor.
		/// </summary>
		private static object mutex = new object();

		public ProfileNode parent;
		public HashSet<ProfileNode> children;

		// for pretty output
		public string name;
		private StackFrame stackFrame;

		private long initTick;
		private long destroyTick;
		private double accumTime;
		/// <summary>
		/// accumTick sums every interval from Start to End; accumTime is that sum in seconds as of
		/// the last End.
		/// </summary>
		private long accumTick;
		private int hostingThread;
		public int nestCount;

		// Coroutine related
		private bool isCoroutineNode;
		private long coroutineInitTick;
		private long coroutineDestroyTick;

		public bool isFolded;
	}
}
