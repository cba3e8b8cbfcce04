/*
 * Carries the control type that ScreenInfo reads from each Screens member.
 */
using System;

namespace Renrenex.InFlow.InstallerUI
{
    class PageAttribute : Attribute
    {
        public Type ControlType { get; set; }
    }
}
