using Poderosa.Commands;
using Poderosa.Forms;

namespace Velnonex.Ordering {
	public static class VelnonexCommandUtil {
		/// <summary>
		/// The window a command runs on; null when the target has none.
		/// </summary>
		public static IPoderosaForm AsPoderosaForm(ICommandTarget target) {
			return (IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm));
		}
	}
}
