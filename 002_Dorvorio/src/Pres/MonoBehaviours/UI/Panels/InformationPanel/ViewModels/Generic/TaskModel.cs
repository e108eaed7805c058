/*
 * Turns raw task fields into a display model: null text fields become "Not Set", and the status
 * string is mapped onto a TaskStatus value.
 */
using Dorvorio.Shared.Models.Internal.InfoPanels;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public class TaskModel
    {
        public TaskStatus Status { get; }
        public string Category { get; }
        public string Type { get; }
        public string StatusText { get; }
        public string ExpiryDate { get; }

        public TaskModel(string category, string type, string status, string expiryDate)
        {
            // Status is parsed from the raw input, so a null status gives Unknown here while
            // StatusText becomes "Not Set".
            Status = ParseStatus(status);
            StatusText = status ?? "Not Set";
            // Only null is replaced; an empty string is kept as it is.
            Category = category ?? "Not Set";
            Type = type ?? "Not Set";
            ExpiryDate = expiryDate ?? "Not Set";
        }

        public TaskModel(TaskModelDto dto) : this(dto.Category, dto.Type, dto.Status, dto.ExpiryDate)
        {
        }

        public static TaskStatus ParseStatus(string status)
        {
            // Lowercasing first makes the match case-insensitive, so "Will Be Drilled" gives
            // WillDrill. Null falls to the default branch and gives Unknown, and so does any text
            // with extra spaces.
            switch (status?.ToLower())
            {
                case "approved":
                    return TaskStatus.Approved;
                case "in process":
                    return TaskStatus.InProcess;
                case "dropped":
                    return TaskStatus.Dropped;
                case "not to be drilled":
                    return TaskStatus.NoDrill;
                case "will be drilled":
                    return TaskStatus.WillDrill;
                default:
                    return TaskStatus.Unknown;
            }
        }
    }
}
