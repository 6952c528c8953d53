using System;
using System.Windows.Forms;

namespace LogAnalyzer
{
    #region Some enumerations

    /// <summary>
    /// Legt fest, ob der <see cref="LogAnalyzer.Grabbers.GrabberBase"/> nach einer Übereinstimmung
    /// weitermachen oder anhalten soll.
    /// </summary>
    public enum GrabAfterMatchAction
    {
        /// <summary>
        /// GoOn lets later rules still see an item after a match. StopHere ends rule evaluation at
        /// this rule.
        /// </summary>
        GoOn,
        StopHere
    }


    /// <summary>
    /// Legt fest, was der <see cref="LogAnalyzer.Grabbers.GrabberBase"/> übergestellten Objekten
    /// welche übereinstimmen, anstellen soll.
    /// </summary>
    public enum GrabAction
    {
        /// <summary>
        /// Accept and Discard say what happens to an item that matches a rule.
        /// </summary>
        Accept,
        Discard
    }

    #endregion
}

namespace LogAnalyzer.Grabbers
{
    #region Some enumerations

    /// <summary>
    /// Zeigt die verfügbaren Protokolle dar, über die ein Grabber
    /// Informationen erhalten kann.
    /// </summary>
    public enum Protocol
    {
        /// <summary>
        /// Transport that a grabber listens on for incoming log lines.
        /// </summary>
        TCP,
        UDP
    }


    /// <summary>
    /// Legt die Codierung fest, mit denen Daten von einem DataGrabber
    /// empfangen werden können.
    /// </summary>
    public enum DataEncoding
    {
        /// <summary>
        /// These names are the encodings a user can pick for data received over the network.
        /// </summary>
        ASCII,
        BigEndianUnicode,
        Unicode,
        UTF32,
        UTF7,
        UTF8,
        /// <summary>
        /// The system's default encoding.
        /// </summary>
        Default
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Stellt einen Delegaten dar, der aufgerufen wird, wenn der Anzeigebereich
    /// eines <see cref="LogAnalyzer.Grabbers.GrabberBase"/> gelöscht werden soll.
    /// </summary>
    public delegate void ClearViewerHandler();


    /// <summary>
    /// Stellt einen Delegaten dar, der aufgerufen wird, wenn ein <see cref="LogAnalyzer.Grabbers.GrabberBase"/>
    /// einen String empfangen hat, der bestimmte Kriterien erfüllt.
    /// </summary>
    public delegate void NewStringIncomingHandler(
        object sender, NewStringIncomingEventArgs e);
    #endregion
}
