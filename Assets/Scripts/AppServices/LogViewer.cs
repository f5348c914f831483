/*
 * Keeps a rolling on-screen log of at most 50 tagged messages in a UI text panel that starts
 * hidden. The three append methods add a severity tag and pass the line to Write, which trims the
 * oldest entry and rebuilds the whole text each time. Start sizes the text and background to the
 * parent rectangle.
 */
namespace Assets.Scripts.AppServices
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityFramework;
	using UnityFramework.API;

	public class LogViewer : ApplicationScript, IAppServicesLogViewer, IAppServicesLogAppender
	{
		private const Int32 Size = 50;

		public GameObject Viewer;
		public Text TextLines;
		public Image Image;

		public void Show() { Viewer.SetActive(true); }

		public void Hide() { Viewer.SetActive(false); }

		/// <summary>
		/// Id 0 hides the panel, id 1 empties both the stored lines and the shown text, and any
		/// other id does nothing.
		/// </summary>
		public void OnButtonClick(Int32 id)
		{
			if (id == 0)
			{
				Hide();
			}
			else if (id == 1)
			{
				_lines.Clear();
				TextLines.text = String.Empty;
			}
		}

		public void Append(String message) { Write("[MSG] " + message); }

		public void AppendWarning(String message) { Write("[WRN] " + message); }

		public void AppendError(String message) { Write("[ERR] " + message); }

		private void Write(String message)
		{
			// Removing before adding keeps the count at Size or below, so the 51st message pushes
			// out the first.
			if (_lines.Count == Size)
				_lines.RemoveAt(0);
			_lines.Add(message);
			TextLines.text = String.Join(Environment.NewLine, _lines.ToArray());
		}

		private void Start()
		{
			// Set sizes.

			var parent = transform.parent;
			var parentRectTransform = parent.transform as RectTransform;

			if (parentRectTransform != null)
			{
				TextLines.GetComponent<RectTransform>().sizeDelta = new Vector2(parentRectTransform.sizeDelta.x, parentRectTransform.sizeDelta.y);
				Image.GetComponent<RectTransform>().sizeDelta = new Vector2(parentRectTransform.sizeDelta.x, parentRectTransform.sizeDelta.y);
			}

			Viewer.SetActive(false);
		}

		private readonly List<String> _lines = new List<String>();
	}
}
