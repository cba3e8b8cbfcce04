/*
 * Builds, once per process in the static constructor, a table that pairs each Screens enum value
 * with the control type given by its PageAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Renrenex.InFlow.InstallerUI
{
    class ScreenInfo
    {
        public static ScreenInfo[] Screens { get; }

        static ScreenInfo()
        {
            var screenList = new List<ScreenInfo>();
            foreach (var memberInfo in typeof(Screens).GetMembers(BindingFlags.Public | BindingFlags.Static))
            {
                // First throws if a member lacks PageAttribute; the type initializer then fails
                // and ScreenInfo cannot be used.
                var attribute = memberInfo.GetCustomAttributes(typeof(PageAttribute), false).OfType<PageAttribute>().First();
                var screen = (Screens)Enum.Parse(typeof(Screens), memberInfo.Name);
                screenList.Add(new ScreenInfo
                {
                    Screen = screen,
                    ControlType = attribute.ControlType
                });
            }

            Screens = screenList.ToArray();
        }

        public Screens Screen { get; set; }
        public Type ControlType { get; set; }
    }
}
