/*
 * Holds the shared object factory for derived objects. It decides, from a property's PSAVersion
 * attribute, whether that property applies to the running version, which is read once when the
 * type initializes.
 */
using System;
using System.Reflection;

using ForeignMigratorCore.ZalnotorData;
using DraraNix.Attributes;

namespace DraraNix
{
	/// <summary>
	/// Summary description for ZalnotorObject.
	/// </summary>
	public abstract class ZalnotorObject
	{
		static private Version m_psaVersion;

		static ZalnotorObject ()
		{
			ZalnotorParams zalnotorParams = new ZalnotorParams();
			// The version is reduced to major.minor, so that, for example, 7.6.1 compares as 7.6
			// against the attribute bounds.
			m_psaVersion = new Version(zalnotorParams.ZalnotorVersion.ToString(2));
		}

		protected IZalnotorObjectFactory m_zalnotorObjectFactory;

		internal ZalnotorObject(IZalnotorObjectFactory zalnotorObjectFactory)
		{
			if (zalnotorObjectFactory == null)
			{
				throw new ArgumentNullException("zalnotorObjectFactory");
			}

			m_zalnotorObjectFactory = zalnotorObjectFactory;
		}

		/// <summary>
		/// Проверка соотношения версии observer'а и версии PSA, указанной в атрибуте свойства
		/// </summary>
		/// <param name="propertyInfo"> Объект, характеризующий свойство</param>
		protected bool checkPSAVersion (PropertyInfo propertyInfo)
		{
			if (propertyInfo == null)
			{
				throw new ArgumentNullException("propertyInfo");
			}

			Object[] attributes = propertyInfo.GetCustomAttributes(typeof(PSAVersionAttribute), false);

			// A property without PSAVersion is treated as outside every range.
			if (attributes.Length == 0)
			{
				return false;
			}

			PSAVersionAttribute attribute = (PSAVersionAttribute)attributes[0];
			// Both bounds are trimmed to two components as well, so build and revision numbers
			// never affect the comparison.
			Version from = new Version(attribute.FromVersion.ToString(2));
			Version to = new Version(attribute.ToVersion.ToString(2));

			// Both bounds are inclusive: with the running version 7.5, a property marked "7.5"
			// (7.5 to 7.6) passes and one marked "7.6" fails.
			return (from <= m_psaVersion && to >= m_psaVersion);
		}
	}
}
