/*
 * Attribute that records whether a target needs localization. The parameterless constructor means
 * required, one instance is allowed per target, and it is inherited.
 */
using System;
using JetBrains.Annotations;

namespace Renrenex.InFlow.InstallerUI.Annotations
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class LocalizationRequiredAttribute : Attribute
	{
		public LocalizationRequiredAttribute() : this(true)
		{
		}

		public LocalizationRequiredAttribute(bool required)
		{
			this.Required = required;
		}

		[UsedImplicitly]
		public bool Required { get; private set; }

		public override bool Equals(object obj)
		{
			LocalizationRequiredAttribute localizationRequiredAttribute = obj as LocalizationRequiredAttribute;
			// Equal only to another instance of this attribute that has the same Required value.
			return localizationRequiredAttribute != null && localizationRequiredAttribute.Required == this.Required;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
