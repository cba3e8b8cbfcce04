/*
 * Two static helpers: one turns a security identifier into its account name without the domain
 * prefix, the other forces every UIElement in a visual subtree to redraw.
 */
using System.Security.Principal;
using System.Windows;
using System.Windows.Media;

namespace Renrenex.InFlow.InstallerUI {
	internal static class Utils {
		public static string GetGroupName(SecurityIdentifier securityIdentifier) {
			string name = securityIdentifier.Translate(typeof(NTAccount)).Value;

			try {
				// Without a backslash, IndexOf gives -1 and Substring(0) returns the whole name;
				// "DOMAIN\Users" becomes "Users".
				return name.Substring(name.IndexOf('\\') + 1);
			}
			catch {
				return name;
			}
		}

		public static void InvalidateAll(DependencyObject visual) {
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++) {
				UIElement child = VisualTreeHelper.GetChild(visual, i) as UIElement;

				// Children that are not UIElements are skipped, along with their whole subtrees.
				if (child != null) {
					child.InvalidateVisual();
					InvalidateAll(child);
				}
			}
		}
	}
}
