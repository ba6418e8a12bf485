using System;

namespace ForeignMigratorCore
{
	/// <summary>
	/// Задает тип фабрики объектов Zalnotor, реализованной в сборке.
	/// </summary>
	[AttributeUsage( AttributeTargets.Assembly, AllowMultiple = false )]
	public class ZalnotorObjectFactoryTypeAttribute : Attribute
	{
		/// <summary>
		/// Тип строящегося объекта (полное имя).
		/// </summary>
		private string m_type;

		/// <summary>
		/// Тип строящегося объекта (полное имя).
		/// </summary>
		public string Type
		{
			get
			{
				return m_type;
			}
		}

		/// <summary>
		/// тип строящегося объекта (полное имя).
		/// </summary>
		/// <param name="type">тип строящегося объекта (полное имя).</param>
		/// <exception cref="ArgumentNullException">Параметр type равен null.</exception>
		public ZalnotorObjectFactoryTypeAttribute( string type )
		{
			if( null == type )
				throw new ArgumentNullException( "type" );

			// Empty is rejected as well as null. The value is passed to Assembly.GetType, so it
			// must be a namespace-qualified type name.
			if( type == string.Empty )
				throw new ArgumentException( "type" );

			m_type = type;
		}
	}
}
