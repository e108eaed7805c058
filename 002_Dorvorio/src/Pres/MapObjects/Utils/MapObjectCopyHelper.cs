/*
 * Builds copies of prospect and application-area map objects. Each copy takes the original's name,
 * object id and geometry but gets a freshly generated Guid, so the copy and the original can
 * coexist as distinct objects. The listed properties are assigned one by one from the original.
 * The case list, work-program phases and participants are then rebuilt through the new object's
 * own methods rather than assigned.
 */
using System;
using Dorvorio.Shared.Models.NOD.Applications;
using Dorvorio.Shared.Models.NOD.Prospect;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.Utils
{
	public class MapObjectCopyHelper : MonoBehaviour
	{
		public static INpdProspect CreateProspectCopy(INpdProspect original)
		{
			// Guid.NewGuid gives the copy its own identity while ObjectId stays the same as the
			// original's. Any property not listed in this initializer keeps whatever value the
			// constructor gives it.
			NpdProspectCases cloneNpdProspectCase1 = new NpdProspectCases(original.Name, original.ObjectId, Guid.NewGuid(), original.ProspectType, original.GetMultiPolygon())
			{
				Block = original.Block,
				ReportedByCompany = original.ReportedByCompany,
				ReferenceDocument = original.ReferenceDocument,
				AssessmentYear = original.AssessmentYear,
				CaseNumber = original.CaseNumber,
				StructuralElement = original.StructuralElement,
				TypeOfTrap = original.TypeOfTrap,
				WaterDepthMeterMsl = original.WaterDepthMeterMsl,
				SeismicDatabase = original.SeismicDatabase,
				InPlaceResources = original.InPlaceResources,
				RecoverableResources = original.RecoverableResources,
				Reservoir = original.Reservoir,
				Probability = original.Probability,
				Parameters = original.Parameters,
				TemperatureTopRes = original.TemperatureTopRes,
				PressureTopRes = original.PressureTopRes,
				CutoffCriteria1 = original.CutoffCriteria1,
				CutoffCriteria2 = original.CutoffCriteria2,
				CutoffCriteria3 = original.CutoffCriteria3,
				Source = original.Source,
				Evaluation = original.Evaluation,
				Result = original.Result,
				MainRisk = original.MainRisk,
				Play = original.Play,
				BelongsToLicence = original.BelongsToLicence,
				LicenceRef = original.LicenceRef,
				NearestRelevantInfrastructure = original.NearestRelevantInfrastructure,
				NearestRelevantInfraKm = original.NearestRelevantInfraKm,
				GeoxId = original.GeoxId,
				RepId = original.RepId,
				P10Polygon = original.P10Polygon,
				P90Polygon = original.P90Polygon
			};
			// Case 1 is always copied. Cases 2 and 3 are added only when NumberOfCases reaches
			// their slot and the case object exists, so a prospect with NumberOfCases 2 and a
			// leftover Case3 yields a copy with two cases.
			cloneNpdProspectCase1.AddCase(original.Case1, 1);
			if (original.NumberOfCases >= 2 && original.Case2 != null)
			{
				cloneNpdProspectCase1.AddCase(original.Case2, 2);
			}
			if (original.NumberOfCases >= 3 && original.Case3 != null)
			{
				cloneNpdProspectCase1.AddCase(original.Case3, 3);
			}
			return cloneNpdProspectCase1;
		}

		public static ApplicationArea CreateApplicationAreaCopy(IApplicationArea original)
		{
			ApplicationArea cloneApplicationArea = new ApplicationArea(original.Name, original.ObjectId, original.Operator, original.CountryCode, Guid.NewGuid(), original.GetMultiPolygon())
			{
				Blocks = original.Blocks,
				Region = original.Region,
				ApplicationYear = original.ApplicationYear,
				Stratigraphic = original.Stratigraphic,
				StratigraphicDelimitation = original.StratigraphicDelimitation,
				ApplicationId = original.ApplicationId,
				ApplicationNo = original.ApplicationNo,
				LicenseReferenceForAdditionalAcreage = original.LicenseReferenceForAdditionalAcreage,
				ApplicationDeliveredBy = original.ApplicationDeliveredBy,
				FeePaidBy = original.FeePaidBy,
				ExpectedDateGranted = original.ExpectedDateGranted,
				ExpectedDateValidTo = original.ExpectedDateValidTo,
				Comments = original.Comments,
				LicenceType = original.LicenceType
			};
			// Phases are appended through AddPhase in the original's order instead of assigning
			// the WorkProgram itself, so the copy keeps its own WorkProgram object.
			foreach (WorkProgramInfo phase in original.WorkProgram.Phases)
			{
				cloneApplicationArea.WorkProgram.AddPhase(phase);
			}
			cloneApplicationArea.WorkProgram.UseWorkProgramFromAnotherLicense = original.WorkProgram.UseWorkProgramFromAnotherLicense;
			// Clearing first drops whatever participants the new object already holds, so the copy
			// ends with exactly the original's participant list in the same order.
			cloneApplicationArea.Participants.Clear();
			cloneApplicationArea.Participants.AddRange(original.Participants);
			return cloneApplicationArea;
		}
	}
}
