/*
 * Plain record of one popup notification, holding its message text, action type and optional click
 * callback, as stored by PopupNotification.SetMessage.
 */
using System;

namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility {
    
    public class SessionNotification {
        public string Message;
        public ActionType ActionType;
        public Action Action;

        public SessionNotification(string message, ActionType actionType, Action action) {
            Message = message;
            ActionType = actionType;
            Action = action;
        }
    }
}
