using System;

namespace Dalvatro.SYSADEX.Common
{
	/// <summary>
	/// Provides an interface for report service provider instances.
	/// </summary>
	/// <remarks>
	/// Custom reporting services that would be deployed within the
	/// reporting client can be plugged into the main reporting engine
	/// through the <see cref="IReportService"/> interface.
	/// </remarks>
	public interface IReportService
	{
		/// <summary>
		/// Generates a report in the form of a specific file.
		/// </summary>
		/// <remarks>
		/// This generic function allows passing the member of <see cref="ReportServiceType"/>
		/// enumeration to avoid confusion and maintain the enumeration typesafety so 
		/// that calling integral value by "pure" integer or string value result in a compiling error.
		/// </remarks>
		/// <param name="asFileName">The full filename of the report to generate.</param>
		/// <param name="aoDataObject">The data object to base the report on.</param>
		/// <param name="atFormat">The output format of the report.</param>
		/// <returns>Report generation completion status.</returns>
		int GenerateReport(string asFileName, byte[] aoDataObject, ReportServiceType atFormat);
	}

	/// <summary>
	/// Report service types and format representation.
	/// </summary>
	public enum ReportServiceType
	{
		/// <summary>Microsoft Excel export format.</summary>
		Excel		=0,	//	Excel5
		/// <summary>Text export format.</summary>
		Text		=1,	//	Txt
		/// <summary>Comma/character delimited text file export format.</summary>
		CSV			=2,	//	Csv
		/// <summary>SYmbolic LinK file export format.</summary>		
		SYLK		=3,	//	Sylk
		/// <summary>Lotus worksheet file export format.</summary>
		WKS			=4,	//	Wks
		/// <summary>Lotus WK1 file export format.</summary>
		WK1			=5,	//	Wk1
		/// <summary>DIF export format.</summary>
		DIF			=6,	//	Dif
		/// <summary>dBASEII table file export format.</summary>
		dBASE2		=7,	//	Db
		/// <summary>dBASEIII table file export format.</summary>
		dBASE3		=8,	//	Db3
		/// <summary>SQL INSERT export format.</summary>
		SQLInsert	=9,	//	Sql
		/// <summary>Window clipboard export format.</summary>
		Clipboard	=10,//	Tab-Delimited text
		/// <summary>PowerSoft Report embedded metadata text page export format.</summary>
		PSReport	=11,//	Srd PowerSoft Report
		/// <summary>Windows Metafile format.</summary>
		WMF			=12,//	Emf
		/// <summary>Simple HTML 3.2 tables without text formatting export format.</summary>
		HTMLTable	=13,//	Htlm3 Html Version 3 unformatted tables
		/// <summary>Excel version 5 export format.</summary>
		Excel5		=14,//	Xls
		/// <summary>Xml 1.0 export format.</summary>
		XML			=15,//	Txt XML version 1.0
		/// <summary>XML Standard Library 1.0 standard export format.</summary>
		XSLFO		=16,//	Fo XML Standard Library 1.0 standild
		/// <summary>PDF 1.1 export format.</summary>
		PDF			=17,//	Pdf 
		/// <summary>Excel 8+ export format.</summary>
		Excel8		=18,//	Xlsx
		/// <summary>Enhanced Metafile format.</summary>
		EMF			=19 //	Emf
	}
}
