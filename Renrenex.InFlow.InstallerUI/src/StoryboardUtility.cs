/*
 * Keeps a static registry of storyboards keyed by an attached string property, so other code can
 * start an animation by key alone. Setting the property on a Storyboard registers it, and
 * PlayStoryboard schedules Begin on that storyboard's dispatcher, logging any failure through the
 * bootstrapper engine.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace Renrenex.InFlow.InstallerUI
{
	public static class StoryboardUtility
	{
		public static readonly DependencyProperty KeyProperty =
			DependencyProperty.RegisterAttached("Key", typeof(string), typeof(StoryboardUtility), new PropertyMetadata(null, KeyChanged));

		/// <summary>
		/// Shared across all keys; a later storyboard given the same key replaces the earlier one.
		/// </summary>
		static Dictionary<string, Storyboard> _storyboards = new Dictionary<string, Storyboard>();

		public static void KeyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var storyboard = obj as Storyboard;
			if (storyboard == null)
				return;
			var key = e.NewValue as string;
			if (_storyboards.ContainsKey(key))
				_storyboards[key] = storyboard;
			else
				_storyboards.Add(key, storyboard);
		}

		public static void PlayStoryboard(string id)
		{
			// Unknown ids are ignored.
			if (_storyboards.ContainsKey(id))
			{
				var storyboard = _storyboards[id];
				if (storyboard.Dispatcher != null)
				{
					var action = new Action(() =>
					{
						try
						{
							storyboard.Begin();
						}
						catch (Exception exception)
						{
							Locator.Get<inFlowBootstrapperApplication>().Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, exception.Message);
							Locator.Get<inFlowBootstrapperApplication>().Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, exception.StackTrace);
						}
					});
					// Queued asynchronously, so PlayStoryboard returns before the animation
					// starts, and exceptions from Begin surface in the queued action rather than
					// to the caller.
					storyboard.Dispatcher.BeginInvoke(action);
				}
			}
		}
		#region KeyProperty
		public static void SetKey(DependencyObject obj, string value)
		{
			obj.SetValue(KeyProperty, value);
		}

		public static string GetKey(DependencyObject obj)
		{
			return (string)obj.GetValue(KeyProperty);
		}
		#endregion
	}
}
