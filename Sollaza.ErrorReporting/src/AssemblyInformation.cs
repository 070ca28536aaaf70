using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Sollaza.ErrorReporting
{
    /// <summary>
    /// Query details about the running program or service
    /// </summary>
	internal static class AssemblyInformation
	{
		private static string _title;
		private static Icon _icon;

        /// <summary>
        /// Gets the title of the element, which will be the assembly title
        /// if it is not empty, or else the assembly name.
        /// </summary>
		public static string Title
		{
			get
			{
				// If several threads read this first at once, GetTitle may run more than once;
				// only one result is stored and returned to all.
				LazyInitializer.EnsureInitialized(ref _title, GetTitle);
				return _title;
			}
		}

		private static string GetTitle()
		{
		    string title;
            Assembly entryAssembly = Assembly.GetEntryAssembly();
			AssemblyName info = entryAssembly.GetName();

			title = info.Name;
			var titleAttribute =
				(AssemblyTitleAttribute)
				entryAssembly.GetCustomAttributes(typeof (AssemblyTitleAttribute), true).FirstOrDefault();
			// An empty title attribute falls back to the assembly name.
			if (titleAttribute != null && !string.IsNullOrEmpty(titleAttribute.Title))
			{
				title = titleAttribute.Title;
			}
			
			return title;
		}
        
        /// <summary>
        /// Gets the icon to use as the default icon. This is either the assembly icon
        /// or a default icon
        /// </summary>
		public static Icon Icon
		{
			get
			{
				LazyInitializer.EnsureInitialized(ref _icon, GetIcon);
				return _icon;
			}
		}

		private static Icon GetIcon()
		{
			// Any failure here, including no entry assembly, drops through to the built-in icon.
			try
			{
				Icon iconResult = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
				if (iconResult != null)
					return iconResult;
			}
			catch
			{
			}
			// couldn't extract, use default error reporting icon
			return Properties.Resources.ErrorReportingIcon;
		}
	}
}
