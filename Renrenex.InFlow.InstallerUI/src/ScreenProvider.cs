/*
 * Maps Screens enum values to WPF Page types and hands out one Page instance per screen, created
 * on first request. The type map is built once by reflection from PageAttribute marks on the
 * enum's members and is shared by all providers, while created pages are cached per provider. A
 * reverse lookup tells which screen a given page object was created for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Renrenex.InFlow.InstallerUI
{
    internal class ScreenProvider
    {
        #region Private Static Reflection Block

        private static Dictionary<Screens, Type> _ScreenTypes;

        /// <summary>
        /// Only enum members carrying PageAttribute get an entry; the other members that GetMembers
        /// returns lack it and are skipped. Enum.Parse turns each member name back into its value.
        /// </summary>
        private static Dictionary<Screens, Type> ScreenTypes
        {
            get
            {
                if (_ScreenTypes == null)
                {
                    _ScreenTypes = new Dictionary<Screens, Type>();

                    foreach (var loopItem in typeof(Screens).GetMembers())
                    {
                        var attribute = loopItem.GetCustomAttributes(typeof (PageAttribute), false).FirstOrDefault() as PageAttribute;

                        if (attribute != null)
                        {
                            Screens screen = (Screens)Enum.Parse(typeof(Screens), loopItem.Name);

                            _ScreenTypes.Add(screen, attribute.ControlType);
                        }
                    }
                }

                return _ScreenTypes;
            }
        }

        #endregion

        #region Private Fields

        private Dictionary<Screens, Page> _screenPages = new Dictionary<Screens, Page>();

        #endregion

        #region Public Properties

        public Page this[Screens screen]
        {
            get
            {
                // Get the page... Lazy-load if needed!
                if (!_screenPages.ContainsKey(screen))
                {
                    // A screen without PageAttribute has no type entry, so this lookup throws
                    // KeyNotFoundException.
                    _screenPages.Add(screen, (Page)Activator.CreateInstance(ScreenTypes[screen]));
                }

                return _screenPages[screen];                
            }
        }

        public Screens? this[Page page]
        {
            get
            {
                // The cast to Screens? makes an unknown page yield null rather than the enum's
                // zero value.
                return _screenPages.Where(x => x.Value == page)
                                   .Select(x => (Screens?)x.Key)
                                   .FirstOrDefault();
            }
        }

        #endregion
    }
}
