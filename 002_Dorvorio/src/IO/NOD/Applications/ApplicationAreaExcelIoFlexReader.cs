/*
 * Reads an application-area workbook from a byte array with FlexFramework.Excel and turns it into
 * an ApplicationAreaExcelDto. Blocks, region data and participants come from the sheet at index 2.
 * The work program comes from a second sheet, index 4 or 3, chosen by checking B5, and that check
 * also decides whether the delivery and fee flags are read. Any exception is logged and gives a
 * null result, so callers must handle null.
 */
using FlexFramework.Excel;
using Dorvorio.IO.utils;
using Dorvorio.Pres.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.IO.NOD.Applications
{
    public class ApplicationAreaExcelIoFlexReader : IApplicationExcelIo
    {
        public ApplicationAreaExcelDto ImportApplication(byte[] source)
        {
            try
            {
                using (System.IO.Stream msWrite = new System.IO.MemoryStream(source))
                {
                    var book = new WorkBook(msWrite);
                    // Index 2 is the third sheet; cells use A1 notation, so B4 here is the cell
                    // the exporter addresses as row 3, column 1.
                    var blockInformationWs = book[2];

                    //Participant sheet is not always 4 for some reason, related to APA2023 template
                    var participantInformationWsIndex = 4;
                    var participantInformationWs = book[participantInformationWsIndex];
                    // Sheet 4 is kept only if its B5 reads Period; otherwise sheet 3 is used and
                    // the newer-template flag is set. If reading B5 throws, sheet 3 is used but
                    // the flag stays false, so columns K and L are still read.
                    bool isTemplateAfterJanuary2024 = false;
                    try
                    {
                        if (!participantInformationWs["B5"].ToString().Equals("Period"))
                        {
                            participantInformationWsIndex = 3;
                            participantInformationWs = book[participantInformationWsIndex];
                            isTemplateAfterJanuary2024 = true;
                        }
                    }
                    catch (Exception e)
                    {
                        participantInformationWsIndex = 3;
                        participantInformationWs = book[participantInformationWsIndex];
                    }

                    // blocks and participants
                    var blocksList = new List<string>();
                    var participantList = new List<ApplicationParticipantInfoDto>();
                    // Rows 4 to 23 are scanned; blocks and participants are collected
                    // independently, so a blank cell in one column does not skip the other, and
                    // list positions need not match spreadsheet rows.
                    for (int i = 4; i < 24; i++)
                    {
                        var block = FlexReaderUtils.TryParseString(blockInformationWs[$"B{i}"]);
                        if (!string.IsNullOrEmpty(block))
                        {
                            blocksList.Add(block);
                        }

                        var companyName = FlexReaderUtils.TryParseString(blockInformationWs[$"F{i}"]);
                        if (!string.IsNullOrEmpty(companyName))
                        {
                            // load and parse information from the following columns
                            var operatorPartner = FlexReaderUtils.TryParseString(blockInformationWs[$"G{i}"]);
                            var sharePreferred = FlexReaderUtils.TryParseDouble(blockInformationWs[$"H{i}"]);
                            var shareLower = FlexReaderUtils.TryParseDouble(blockInformationWs[$"I{i}"]);
                            var shareUpper = FlexReaderUtils.TryParseDouble(blockInformationWs[$"J{i}"]);

                            //Template now have the file delivery end and the fee paid by sections on another sheet
                            var applicationDeliveredByExist = false;
                            var feePaidByExist = false;
                            if (!isTemplateAfterJanuary2024)
                            {
                                // A flag counts only when the parsed cell equals X exactly; for
                                // newer templates both flags stay false.
                                applicationDeliveredByExist = FlexReaderUtils.TryParseString(blockInformationWs[$"K{i}"]) == "X";
                                feePaidByExist = FlexReaderUtils.TryParseString(blockInformationWs[$"L{i}"]) == "X";
                            }

                            var participant = new ApplicationParticipantInfoDto(companyName,
                                operatorPartner,
                                sharePreferred,
                                shareLower,
                                shareUpper,
                                applicationDeliveredByExist,
                                feePaidByExist);
                            participantList.Add(participant);
                        }
                    }

                    var blocks = blocksList;
                    // Region, license reference and stratigraphy are read only from row 4, where
                    // the exporter writes them.
                    var region = FlexReaderUtils.TryParseString(blockInformationWs["C4"]);
                    var licRef = FlexReaderUtils.TryParseString(blockInformationWs["D4"]);
                    var strat = FlexReaderUtils.TryParseString(blockInformationWs["E4"]);
                    var participants = participantList;

                    var appArea = new ApplicationAreaExcelDto
                    {
                        Blocks = blocks.ToArray(),
                        Region = region,
                        LicenseReferenceForAdditionalAcreage = licRef,
                        StratigraphicDelineation = strat,
                        Participants = participants,

                    };
                    // The area's delivery and fee companies come from the first participant with
                    // each flag set, and stay unset when none has it.
                    if (participants.Any(x => x.ApplicationDeliveredBy))
                    { appArea.ApplicationDeliveredBy = participants.First(x => x.ApplicationDeliveredBy).CompanyName; }
                    if (participants.Any(x => x.FeePaidBy))
                    { appArea.FeePaidBy = participants.First(x => x.FeePaidBy).CompanyName; }

                    // An X in G3 marks a work program taken from another license, so
                    // WorkProgramDto is left unset.
                    if (FlexReaderUtils.TryParseString(participantInformationWs["G3"]) != "X")
                    {
                        var workProInfoStartRow = 6;
                        var workProInfoEndRow = 10;
                        var wpDto = new ApplicationWorkProgramDto();
                        var phaseList = new List<ApplicationWorkProgramInfoDto>();
                        // Rows 6 to 9 are read, since the end row is exclusive; a row counts as a
                        // phase only when its program text in column E is non-empty.
                        for (int j = workProInfoStartRow; j < workProInfoEndRow; j++)
                        {
                            var workProgram = FlexReaderUtils.TryParseString(participantInformationWs[$"E{j}"]);
                            if (!string.IsNullOrEmpty(workProgram))
                            {
                                // load and parse information from the next 3 columns
                                int phase = FlexReaderUtils.TryParseInt(participantInformationWs[$"C{j}"]);
                                int durationYear = FlexReaderUtils.TryParseInt(participantInformationWs[$"D{j}"]);
                                string decision = FlexReaderUtils.TryParseString(participantInformationWs[$"F{j}"]);
                                var wpInfo = new ApplicationWorkProgramInfoDto(phase, durationYear, workProgram, decision);
                                phaseList.Add(wpInfo);
                            }
                        }
                        wpDto.Phases = phaseList;

                        // F11 is read like the other integer cells, so a blank or non-integer
                        // value does not stop the import.
                        wpDto.ExtensionPeriod = FlexReaderUtils.TryParseInt(participantInformationWs["F11"]);

                        appArea.WorkProgramDto = wpDto;
                    }
                    
                    msWrite.Dispose();
                    return appArea;
                }
            }
            catch (Exception e)
            {
                PlatformSpecificCodeSwitcher.Log($"Excel import failed with message {e.Message}.", true);
                return null;
            }
        }
    }

    /// <summary>
    /// Holds the phases read from the work-program rows and the extension period from F11; Phases
    /// starts as an empty list rather than null.
    /// </summary>
    public class ApplicationWorkProgramDto
    {
        public List<ApplicationWorkProgramInfoDto> Phases { get; set; }
        public int ExtensionPeriod { get; set; }

        public ApplicationWorkProgramDto()
        {
            Phases = new List<ApplicationWorkProgramInfoDto>();
        }
    }

    /// <summary>
    /// One work-program row: phase number from column C, duration from D, program text from E and
    /// decision from F, fixed at construction.
    /// </summary>
    public class ApplicationWorkProgramInfoDto
    {
        public int Phase { get; }

        public int DurationYear { get; }

        public string WorkProgram { get; }
        public string Decision { get; }

        public ApplicationWorkProgramInfoDto(int phase,
            int durationYear,
            string workProgram,
            string decision)
        {
            Phase = phase;
            DurationYear = durationYear;
            WorkProgram = workProgram;
            Decision = decision;
        }
    }
}
