/*
 * Drives a running Photoshop instance through late-bound COM calls, each routed through Invoke and
 * its InvokeMember call. The Photoshop field is created when a helper is constructed, and the
 * constructor then resolves type IDs through it that the action queries reuse. GetActionSets and
 * GetActionsFromSet read loaded actions by passing ActionReference objects to ExecuteActionGet.
 * The public ProcessDocument either runs an action and saves the last open document, or opens a
 * file and waits until Photoshop's document count changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;

namespace ActionRunner
{
    public class PhotoshopHelper
    {
        #region Constructor

        /// <summary>
        /// Runs after the Photoshop field initializer, so the COM object already exists; each
        /// CharIDToTypeID call is a round trip to Photoshop.
        /// </summary>
        public PhotoshopHelper()
        {
            gKeyNumberOfChildren = CharIDToTypeID("NmbC");
            gClassActionSet = CharIDToTypeID("ASet");
            gClassAction = CharIDToTypeID("Actn");
            gKeyName = CharIDToTypeID("Nm  ");
        }

        #endregion

        #region Variables

        private const string GetInteger = "GetInteger";
        private int gClassActionSet;
        private int gClassAction;
        private int gKeyName;
        private int gKeyNumberOfChildren;
        /// <summary>
        /// Built from the suffix GetPhotoshopVersion returns; if none of its ProgIDs is registered
        /// that method returns null, leaving only the bare prefix as the ProgID.
        /// </summary>
        Object Photoshop = Activator.CreateInstance(Type.GetTypeFromProgID("Photoshop.Application." + GetPhotoshopVersion()));

        #endregion

        #region Methods

        #region Get Photoshop Scripting Methods and Properties

        /// <summary>
        /// Call, GetProperty and SetProperty differ only in the BindingFlags they hand to Invoke;
        /// args become the COM member's parameters in order.
        /// </summary>
        private object Call(Object target, String member, params Object[] args)
        {
            return Invoke(target, member, BindingFlags.InvokeMethod, args);
        }

        private Int32 CharIDToTypeID(String charID)
        {
            return (int)Call(Photoshop, "CharIDToTypeID", charID);
        }

        private Object ExecuteActionGet(Object actionReference)
        {
            return Call(Photoshop, "ExecuteActionGet", actionReference);
        }

        private Object GetProperty(Object target, String member, params Object[] args)
        {
            return Invoke(target, member, BindingFlags.GetProperty, args);
        }

        /// <summary>
        /// Reads the name key from a descriptor; GetActionSets checks HasKey first, but the action
        /// loop in GetActionsFromSet does not.
        /// </summary>
        private String GetString(Object actionDescriptor)
        {
            return (string)GetProperty(actionDescriptor, "GetString", gKeyName);
        }

        private Object ActionDescriptor()
        {
            return Activator.CreateInstance(Type.GetTypeFromProgID("Photoshop.ActionDescriptor." + psVersion)); 
        }

        private Object ActionReference()
        {
            return Activator.CreateInstance(Type.GetTypeFromProgID("Photoshop.ActionReference." + psVersion));
        }

        private object SetProperty(Object target, String member, params Object[] args)
        {
            return Invoke(target, member, BindingFlags.SetProperty, args);
        }

        private Boolean HasKey(Object actionDescriptor)
        {
            return (Boolean)GetProperty(actionDescriptor, "HasKey", gKeyName);
        }

        /// <summary>
        /// Any failure from the target member surfaces as an exception; a COM error, which
        /// InvokeMember wraps in a TargetInvocationException, is handed on as the COMException
        /// itself. Callers decide which exceptions to catch.
        /// </summary>
        private Object Invoke(Object target, String member, BindingFlags flag, params Object[] args)
        {
            try
            {
                return target.GetType().InvokeMember(member, flag, null, target, args);
            }
            catch (TargetInvocationException exception) when (exception.InnerException is COMException)
            {
                throw exception.InnerException;
            }
        }

        #endregion

        #region Photoshop Communication

        /// <summary>
        /// Puts setIndex under the action-set class, so the reference names that set; callers pass
        /// one-based indexes.
        /// </summary>
        public void PutIndex(Object actionReference, Int32 setIndex)
        {
            Call(actionReference, "PutIndex", gClassActionSet, setIndex);
        }

        /// <summary>
        /// Does not inspect what Open did: it returns true once the document count differs from the
        /// value read just after Open, and false only if the wait throws.
        /// </summary>
        private bool AutoOpen(string path)
        {
            Call(Photoshop, "Open", path); 

            try
            {
                int count = GetDocumentCount();

                // Busy-waits, pumping Windows Forms messages with DoEvents so the UI keeps
                // responding, until the count changes.
                while (count == GetDocumentCount())
                {
                    Application.DoEvents();
                }
            }
            catch (Exception)
            {     
                return false;
            }
            return true; 
        }

        /// <summary>
        /// Exact, case-sensitive match over GetActionSets, giving a zero-based position or -1.
        /// Example: sets [Default, Web] give 1 for "Web" and -1 for "web".
        /// </summary>
        public int GetActionSetIndex(string setName)
        {
            IList<string> actionSets = GetActionSets();

            for (int i = 0; i <= actionSets.Count - 1; i++)
            {
                if (actionSets[i] == setName) 
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Walks sets by one-based index from 1; the catch below is the loop's only exit, taken at
        /// the first index where ExecuteActionGet throws. A null descriptor, or one without a name
        /// key, is skipped while the index still advances, so such a gap does not end the walk.
        /// </summary>
        public List<String> GetActionSets()
        { 
            List<String> actionSets = new List<String>();
            Int32 actionSetIndex = 1;
            bool receiving = true;

            Object actionDescriptor; 
            while (receiving)
            { 
                Object actionReference = ActionReference();
                PutIndex(actionReference, actionSetIndex);

                try
                {
                    actionDescriptor = ExecuteActionGet(actionReference);
                }
                catch (Exception)
                {
                    receiving = false;
                    return actionSets;
                }

                if (actionDescriptor != null && HasKey(actionDescriptor))
                {
                    actionSets.Add(GetString(actionDescriptor));
                }
                actionSetIndex++;
            }

            return actionSets;
        }

        public List<String> GetActionsFromSet(String setName)
        {
            // Shifts to Photoshop's one-based index: Default at position 0 is queried as set 1; an
            // unknown name gives -1 and so index 0.
            Int32 setIndex = GetActionSetIndex(setName) + 1; 
            List<String> actions = new List<String>();
            Int32 actionCount = 0;

            Object actionDescriptor;
            Object actionReference = ActionReference();
            PutIndex(actionReference, setIndex);   

            try
            {
                actionDescriptor = ExecuteActionGet(actionReference);
            }
            catch (Exception)
            {
                return actions;
            }

            if (HasKey(actionDescriptor))
            {
                // If the set descriptor lacks the name key, actionCount stays 0 and the loop below
                // adds nothing.
                actionCount = (Int32)GetProperty(actionDescriptor, GetInteger, gKeyNumberOfChildren);
            }

            for (int i = 1; i <= actionCount; i++)
            {
                Object nestedActionReference = ActionReference();
                // The action index is put before the set index, so the reference names action i
                // inside set setIndex; failures in this loop are not caught and reach the caller.
                Call(nestedActionReference, "PutIndex", gClassAction, i);
                PutIndex(nestedActionReference, setIndex);
                actionDescriptor = Call(Photoshop, "ExecuteActionGet", nestedActionReference);
                actions.Add(GetString(actionDescriptor));
            }
            return actions;
        }

        /// <summary>
        /// Returns 1 when Documents or its Count cannot be read, so a failed read looks the same as
        /// one open document.
        /// </summary>
        public int GetDocumentCount()
        {
            try
            {
                Object documents = GetProperty(Photoshop, "Documents");
                return (int)GetProperty(documents, "Count");
            }
            catch (Exception)
            {
                return 1;
            } 
        }

        public void LoadActionSet(String path)
        {
            Call(Photoshop, "Load", path);
        }

        /// <summary>
        /// Loads the item's image path, runs the chosen action, then saves the last document either
        /// with no options when saveAsPSD is true, or flattened as JPEG. Only a COMException from
        /// DoAction or the save steps yields false; Load sits outside both try blocks, so its
        /// errors propagate.
        /// </summary>
        public Boolean ProcessDocument(QueueItem item, String saveAs, Boolean saveAsPSD)
        {
            Call(Photoshop, "Load", item.ImagePath);

            // run action chosen by user
            try
            {
                Call(Photoshop, "DoAction", item.ActionName, item.ActionSetName);
            }
            catch (COMException)
            {
                return false;
            }

            try
            {
                Object documents = GetProperty(Photoshop, "Documents");
                Int32 documentsCount = (int)GetProperty(documents, "Count");

                // Passing Count to Item selects the final entry of the one-based Documents
                // collection.
                Object currentDocument = Call(documents, "Item", documentsCount);

                if (saveAsPSD)
                {
                    Call(currentDocument, "SaveAs", saveAs);
                    Call(currentDocument, "Close");
                }
                else
                {
                    // Flattening comes first because JPEG holds a single layer; both branches
                    // close the document after saving.
                    Call(currentDocument, "Flatten");

                    Object JPEGSaveOptions = Activator.CreateInstance(Type.GetTypeFromProgID("Photoshop.JPEGSaveOptions." + psVersion));
                    SetProperty(JPEGSaveOptions, "EmbedColorProfile", true);
                    SetProperty(JPEGSaveOptions, "Quality", 12);

                    Call(currentDocument, "SaveAs", saveAs, JPEGSaveOptions);

                    Call(currentDocument, "Close");
                }
            }
            catch (COMException)
            {
                return false;
            } 
            return true;
        }

        /// <summary>
        /// Same steps as the QueueItem overload, with paths and names passed separately; reached
        /// from the seven-argument ProcessDocument when neither flag is set.
        /// </summary>
        private Boolean ProcessDocument(string imagePath, string actionName, string actionSetName, string saveAs, Boolean saveAsPSD)
        {
            Call(Photoshop, "Load", imagePath);

            // run action chosen by user
            try
            {
                Call(Photoshop, "DoAction", actionName, actionSetName);
            }
            catch (COMException)
            {
                return false;
            }

            try
            {
                Object documents = GetProperty(Photoshop, "Documents");
                Int32 documentsCount = (int)GetProperty(documents, "Count");

                Object currentDocument = Call(documents, "Item", documentsCount);

                if (saveAsPSD)
                {
                    Call(currentDocument, "SaveAs", saveAs);
                    Call(currentDocument, "Close");
                }
                else
                {
                    Call(currentDocument, "Flatten");

                    Object JPEGSaveOptions = Activator.CreateInstance(Type.GetTypeFromProgID("Photoshop.JPEGSaveOptions." + psVersion));
                    SetProperty(JPEGSaveOptions, "EmbedColorProfile", true); 
                    SetProperty(JPEGSaveOptions, "Quality", 12);

                    Call(currentDocument, "SaveAs", saveAs, JPEGSaveOptions); 

                    Call(currentDocument, "Close");
                }
            }
            catch (COMException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Probes ProgIDs from the 55 series down to 7, the dotted form before the bare one, and
        /// returns the first match's leading part; null if none is registered.
        /// </summary>
        private static String GetPhotoshopVersion()
        {
            if (Type.GetTypeFromProgID("Photoshop.Application.55.1") != null)
            { 
                return "55";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.55") != null)
            {
                return "55";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.12.1") != null)
            {
                return "12";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.12") != null)
            {
                return "12";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.11.1") != null)
            {
                return "11";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.11") != null)
            {
                return "11";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.10.1") != null)
            {
                return "10";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.10") != null)
            {
                return "10";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.9.1") != null)
            {
                return "9";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.9") != null)
            {
                return "9";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.8") != null)
            {
                return "8";
            }
            if (Type.GetTypeFromProgID("Photoshop.Application.7") != null)
            {
                return "7";
            }
            return null;
        }

        /// <summary>
        /// Opens the file, runs the action, then waits until the document count changes. Exceptions
        /// from DoAction are discarded, so the wait starts even if the action failed; false comes
        /// only from an exception during the wait.
        /// </summary>
        private Boolean ProcessDocumentStopStep(string imagePath, string actionName, string actionSetName)
        {
            Call(Photoshop, "Open", imagePath);

            // run action chosen by user

            try
            {
                try
                {
                    Call(Photoshop, "DoAction", actionName, actionSetName);
                }
                catch (Exception)
                {

                }

                int count = GetDocumentCount();

                while (count == GetDocumentCount())
                {
                    Application.DoEvents();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;

        }

        #endregion

        #endregion Methods

        /// <summary>
        /// Resolved once, before the first helper exists, and read by each factory that builds a
        /// descriptor, reference or JPEG options object.
        /// </summary>
        static string psVersion = GetPhotoshopVersion();

        /// <summary>
        /// isStopStep takes precedence over isAutoOpener. Both of those branches get saveAs as the
        /// file to open; imagePath and saveAsPSD are used only by the plain branch.
        /// </summary>
        public bool ProcessDocument(string imagePath, string actionName, string actionSetName, string saveAs, Boolean saveAsPSD, Boolean isStopStep, Boolean isAutoOpener)
        {
            if (isStopStep)
            {
                return ProcessDocumentStopStep(saveAs, actionName, actionSetName);
            }
            else if (isAutoOpener)
            {
                return AutoOpen(saveAs);
            }
            else
            {
                return ProcessDocument(imagePath, actionName, actionSetName, saveAs, saveAsPSD);
            }
        }
    }
}
