/*
 * Defines text layout enums for fixed-width handling, number display formats, box fitting,
 * vertical and horizontal alignment, and font layer kinds. Each is numbered from zero in the
 * listed order.
 */
using UnityEngine;
using System.IO.Compression;

namespace SyraDex
{
public enum SVGTextFixedWidth
{
	/// <summary>
	/// None is zero, so a default-initialised field means no fixed width.
	/// </summary>
	SVGTextFixedWidth_None,
	SVGTextFixedWidth_Numbers,
	SVGTextFixedWidth_All
}

public enum SVGTextNumberFormat
{
	SVGTextNumberFormat_General = 0,
	SVGTextNumberFormat_Separated,
	SVGTextNumberFormat_HH_MM,
	SVGTextNumberFormat_HH_MM_SS,
	SVGTextNumberFormat_dDD_hHH_mMM_sSS,
	SVGTextNumberFormat_dDD_hHH_mMM,
	SVGTextNumberFormat_dDDhHHmMMsSS,
	SVGTextNumberFormat_dDDhHHmMM,
	SVGTextNumberFormat_dD_hH_mM_sS,
	SVGTextNumberFormat_dD_hH_mM,
	SVGTextNumberFormat_dDhHmMsS,
	SVGTextNumberFormat_dDhHmM,
	SVGTextNumberFormat_hHH_mMM_sSS,
	SVGTextNumberFormat_hHH_mMM,
	SVGTextNumberFormat_hHHmMMsSS,
	SVGTextNumberFormat_hHHmMM,
	SVGTextNumberFormat_hH_mM_sS,
	SVGTextNumberFormat_hH_mM,
	SVGTextNumberFormat_hHmMsS,
	SVGTextNumberFormat_hHmM,
	SVGTextNumberFormat_dDD_hHH_mMM_sSS_Longest,
	SVGTextNumberFormat_dD_hH_mM_sS_Longest,
	SVGTextNumberFormat_dD_hH_mM_sS_Longest2,
	/// <summary>
	/// Total comes last with value 23, which equals the number of formats above it; new formats
	/// must go before it to keep that true.
	/// </summary>
	SVGTextNumberFormat_Total
}

public enum SVGTextBoxType
{
	SVGTextBox_None,
	SVGTextBox_Wrap,
	SVGTextBox_Fit
}

public enum SVGTextAlignmentVert
{
	SVGTextAlignmentVert_Top,
	SVGTextAlignmentVert_Middle,
	SVGTextAlignmentVert_Bottom
}

public enum SVGTextAlignmentHorz
{
	SVGTextAlignmentHorz_Left,
	SVGTextAlignmentHorz_Centre,
	SVGTextAlignmentHorz_Right
}
	public enum FontLayerType
	{
		FontLayerType_Fill,
		FontLayerType_Stroke,
		FontLayerType_Shadow
	}

}
