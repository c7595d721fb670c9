/*
 * Declares enumerations used across the forms code. Most members carry explicit numbers, so adding
 * a member elsewhere leaves existing values unchanged.
 */
using System;
using System.Collections.Generic;

namespace Alrivio.Forms
{
	public enum AxSelectMode
	{
		None = 0,
		OneRow = 1,
		Range = 2,
		Detail = 3
	}

	public enum OutsourceKind
	{
		File = 0,
		Code = 1
	}

	public enum OutsourceFileFormat
	{
		RecordPerLine = 0,//AxDeli
		AxisXml = 1,     //AxisXML
		MsXml = 2       //what the MS file exporter does
	}

	/// <summary>
	/// DataManager.CreateFromDataSource handles AllOfOneType, Fishnet and Outsource; None or any
	/// other value ends in an exception there.
	/// </summary>
	public enum NutDataSourceKind
	{
		None = 0,
		AllOfOneType = 1,
		Fishnet = 2,
		Outsource = 3
	}

    public enum BulkOpStepKind
    {
        UserReview = 0,
        Mailmerge = 1,
        Email = 2,
        Massage = 3,
        Export = 4,
        ModifyFish = 5,
        CreateFish = 6,
        DeleteFish = 7,
        UserDefined = 8
    }

    public enum NutType
    {
        Fishnet = 0,
        Outsource = 1,
        List = 2,
        Slate = 3,
        Report = 4,
        LabelPrint = 5,
        BulkOp = 6,
        Code = 7,
        UserDef = 8,
        Any = 9,
    }

    /// <summary>
    /// These members have no explicit numbers, so they take 0, 1 and 2 in declaration order.
    /// </summary>
    public enum NutEditingContext
    {
        ResultsOnly,
        ResultsFirst,
        DesignFirst
    }
}
