/*
 * Draws the profiler's node tree on screen as an indented list that can be folded. Awake calls
 * ProfileNodeRootInitializer.Initialize, and Update refreshes a text snapshot of all threads every
 * tenth frame. OnGUI passes the bottom node of each thread's stack to DrawNode.
 */
using UnityEngine;
using System.Collections.Generic;
using Obdemex.General;

namespace Obdemex.Core {
	public class IncodeProfilerGUI : MonoBehaviour {

		private string profilerText = string.Empty;
		private int frameCount = 0;
		private GUIStyle profilerTextStyle = new GUIStyle();
		private int lineHeight;
		private int buttonSize;

		private GUIStyle profilerButtonTextStyle = new GUIStyle();

		// Use this for initialization
		void Awake () {
			ProfileNodeRootInitializer.Initialize ();
		}

		void Start () {
			profilerTextStyle.fontSize = 32;
			lineHeight = 48;
			buttonSize = 48;

			profilerButtonTextStyle.fontSize = 48;
			profilerTextStyle.normal.textColor = Color.red;
		}
		
		// Update is called once per frame
		void Update () {
			// frameCount starts at 0, so the snapshot is taken on frames 0, 10, 20 and so on.
			if (frameCount % 10 == 0) {
				profilerText = ProfileNode.GetAllSampledTime ();
			}
			frameCount++;
		}

		void OnGUI () {

			int currentLine = 0;
			List<ProfileNode> rootNodes = ProfileNode.GetAllRootNodes ();

			foreach (ProfileNode node in rootNodes) {

				DrawNode (node, ref currentLine);

			}
		}

		/// <summary>
		/// Draws depth first, and because line is shared through ref, each drawn node takes the
		/// next row. With nestCount 2 on row 3, the label sits at x = 48 + 2*48 = 144, y = 3*48 =
		/// 144, and its fold button sits at x = 96.
		/// </summary>
		void DrawNode(ProfileNode node, ref int line) {
			string partialMsg = node.GetUnindentedSampledTime ();
			// Kept because line moves on as the children are drawn, while the button must stay on
			// this node's own row.
			int myLine = line;
			GUI.Label(new Rect(buttonSize + node.nestCount*buttonSize, line*lineHeight, Screen.width, lineHeight), partialMsg, profilerTextStyle);

			line++;

			if (node.children.Count > 0) {
				if (!node.isFolded) {
					if (GUI.Button(new Rect(node.nestCount*buttonSize, myLine*lineHeight, buttonSize, buttonSize), "-")) {
						node.isFolded = true;
					}
				} else {
					if (GUI.Button(new Rect(node.nestCount*buttonSize, myLine*lineHeight, buttonSize, buttonSize), "+")) {
						node.isFolded = false;
					}
				}

				// A folded node skips its children, so the rows after it move up.
				if (!node.isFolded) {
					foreach (ProfileNode child in node.children) {
						DrawNode (child, ref line);
					}
				}
			}
		}
	}
}
