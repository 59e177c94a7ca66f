/*
 * Supplies a toolbar made of a single login button bound to the login command, with 24 by 24
 * images. The element array is built on first request and the same array is returned afterwards.
 */
using System;

using Poderosa;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Util;

using Velnonex.Data;
using Velnonex.Commands;
using Velnonex.Environment;

namespace Velnonex.Data {
	public class LoginToolBarComponent : IToolBarComponent {
		/// <summary>
		/// The constructor and the Icon getter both read bitmap 9 of the large sessions image list.
		/// The image is aligned to the left of a fixed label text.
		/// </summary>
		class LoginButton :ToolBarCommandButtonImpl {

			public LoginButton()
				: base( VelnonexPlugin.Instance.Commands.LoginCommand , GetIcon( 9 ) ) {
				this._imageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			}
			public override System.Drawing.Image Icon { get { return GetIcon( 9 ); } }
			public override string Text { get { return "接続"; } }
			static System.Drawing.Image GetIcon( int index ) { return VelnonexRoot.CommonIcons.LargeSessions.GetBitmap( index ); }
		}

		IToolBarElement[] _elements;
		ToolBarCommandButtonImpl _loginOrOfflineModeButton;

		private void CreateToolBar() {
			_elements = new IToolBarElement[1];
			_loginOrOfflineModeButton = new LoginButton();

			_elements[0] = _loginOrOfflineModeButton;
		}

		IToolBarElement[] IToolBarComponent.ToolBarElements {
			get {
				// Built on the first access only.
				if( _elements == null ) CreateToolBar();
				return _elements;
			}

		}

		System.Drawing.Size IToolBarComponent.BarImageSize {
			get { return new System.Drawing.Size( 24 , 24 ); }
		}

		IAdaptable IAdaptable.GetAdapter( Type adapter ) {
			return BUtil.DefaultGetAdapter( this , adapter );
		}
	}
}
