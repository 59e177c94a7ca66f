/*
 * Queues error messages and shows them on a later Application.Idle pass rather than at the call
 * site. AttachToApplication must run first because it creates the queue and hooks Check. Until
 * then, ShowLater drops every call. Once a FatalExit entry is queued, later non-fatal entries are
 * discarded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Velnonex.Forms {
	public class UIError {
		public enum ErrorType {
			FatalExit,
			StockLocalError
		}

		private class Tag {
			public ErrorType _errorType;
			public Form _form; //nullただし呼んだスレッドが正しいことが条件。この呼出元がおかしいと知らん
			public string _message;

			public Tag(ErrorType errorType, Form form, string message) {
				_errorType = errorType;
				_form = form;
				_message = message;
			}
		}
		/// <summary>
		/// Null until AttachToApplication runs; ShowLater uses that to ignore earlier calls.
		/// </summary>
		private List<Tag> _tags;

		public void AttachToApplication() {
			_tags = new List<Tag>();
			Application.Idle += Check;
		}

		public void ShowLater(ErrorType errorType, Form form, string message) {
			if (_tags == null)
				return;
			if (errorType != ErrorType.FatalExit && ContainsFatalExitError()) //どうせExitするのでこれ以外は無視
				return;

			Tag tag = new Tag(errorType, form, message);
			_tags.Add(tag);
		}

		private void Check(object sender, EventArgs args) {
			if (_tags.Count == 0)
				return;

			// Copying and clearing before showing means entries added while a modal box is open
			// wait for a later Idle pass instead of being shown twice.
			Tag[] tags = _tags.ToArray(); //ぎゃーおーばーらんされるかもー
			_tags.Clear();
			for (int i = 0; i < tags.Length; i++)
				ShowError(tags[i]);
		}

		private void ShowError(Tag tag) {
			if (tag._form == null || tag._form.IsDisposed)
				MessageBox.Show(tag._message, VelnonexVersionInfo.APPLICATION_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			else
				MessageBox.Show(tag._form, tag._message, VelnonexVersionInfo.APPLICATION_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			// Exit happens only after the user dismisses the box.
			if (tag._errorType == ErrorType.FatalExit)
				Velnonex.Environment.VelnonexPlugin.Instance.PoderosaApplication.ExitApplication();
		}

		private bool ContainsFatalExitError() {
			foreach (Tag tag in _tags) {
				if (tag._errorType == ErrorType.FatalExit)
					return true;
			}
			return false;
		}
	}
}
