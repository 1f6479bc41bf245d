using System;


namespace Dalvatro.SYSADEX.Common
{
	/// <summary>
	/// Represents how the XML encoding occurs.
	/// </summary>
	public enum XmlStyle
	{
		/// <summary>
		/// Normal styling for a sample piece of xml should be as follows:
		/// 
		///	<![CDATA[
		///	<Column Index="2">
		///		<DataType>Char</DataType>
		///		<Name>CarrierCode</Name>
		///	</Column>
		///	<Column Index="1">
		///		<DataType>Char</DataType>
		///		<Name>TabName</Name>
		///	</Column>
		///	<Column Index="4">
		///		<DataType>Decimal</DataType>
		///		<Name>NewValue</Name>
		///	</Column>
		///  ]]>
		/// </summary>
		Normal = 2,
		/// <summary>
		/// Where each sub object should appear in it's own tag.
		/// 
		/// <example>
		///	<![CDATA[
		///	<CarrierCode>A</CarrierCode>
		///	<TabName>Drvmstr</TabName>
		///	<NewValue>0.0</NewValue>
		///  ]]>	
		///  </example>
		/// </summary>
		AsList = 1,
		/// <summary>
		/// Where each sub object appears as attributes of a single tag.
		/// <example>
		///	<![CDATA[
		///	<Column Name="CarrierCode" Index="2" DataType="Char" />
		///	<Column Name="TabName" Index="1" DataType="Char" />
		///	<Column Name="NewValue" Index="4" DataType="Decimal" />
		///  ]]>	
		///  </example>
		/// </summary>
		AsString = 0
	}
}
