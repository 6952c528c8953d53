/*
 * Supplies localized strings through one shared instance bound to a chosen culture. SetCulture
 * stores the culture and drops that instance, so the next read of Current builds a new one with
 * it, then raises CultureChanged. GetString looks names up in the project resources for that
 * culture and formats any arguments into them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Diagnostics;

namespace LogAnalyzer.Globalization
{
  internal class ResourceManager
  {
    #region singleton

    private static ResourceManager _current = null;

    private static object _generatingCurrent = new object();

    /// <summary>
    /// Builds the instance lazily with the last culture set; before any SetCulture it uses the
    /// calling thread's CurrentUICulture.
    /// </summary>
    public static ResourceManager Current
    {
      get
      {
        // Read once, so a culture change that clears the field after the check cannot make this
        // return null.
        ResourceManager current = _current;
        if (current == null)
        {
          lock (_generatingCurrent)
          {
            if (_current == null)
              _current = new ResourceManager(_ciSet);
            current = _current;
          }
        }

        return current;
      }
    }
    #endregion

    #region ChangeCulture

    private static CultureInfo _ciSet = null;

    public static void SetCulture(int id)
    {
      ChangeCulture(new CultureInfo(id));
    }

    public static void SetCulture(string name)
    {
      ChangeCulture(new CultureInfo(name));
    }

    /// <summary>
    /// A culture with the same LCID as the current one changes nothing and raises no event.
    /// </summary>
    private static void ChangeCulture(CultureInfo ci)
    {
      if ((_ciSet != null) && (ci.LCID == _ciSet.LCID))
        return;
      
      // The next read of Current builds a fresh instance with _ciSet. References obtained earlier
      // keep the old culture. Under the lock, so an instance being built is not left in place.
      lock (_generatingCurrent)
      {
        _ciSet = ci;
        _current = null;
      }

      // Handlers run on the thread that changed the culture, after Current already returns the new
      // culture.
      CultureChangedHandler t = _cultureChanged;
      if (t != null)
        t(ci);
    }

    #endregion

    #region event

    public delegate void CultureChangedHandler(CultureInfo newCulture);

    private static CultureChangedHandler _cultureChanged;

    public static event CultureChangedHandler CultureChanged
    {
      // Lock-free subscription: the combined delegate is stored only if the field still holds the
      // value it was built from, otherwise the loop retries with the new value; remove works the
      // same way.
      add
      {
        while (true)
        {
          CultureChangedHandler oldCultureChanged = _cultureChanged;
          CultureChangedHandler newCultureChanged = (CultureChangedHandler)Delegate.Combine(oldCultureChanged, value);
          CultureChangedHandler c = Interlocked.CompareExchange<CultureChangedHandler>(ref _cultureChanged, newCultureChanged, oldCultureChanged);
          if (c == oldCultureChanged) return;
        }
      }
      remove
      {
        while (true)
        {
          CultureChangedHandler oldCultureChanged = _cultureChanged;
          CultureChangedHandler newCultureChanged = (CultureChangedHandler)Delegate.Remove(oldCultureChanged, value);
          CultureChangedHandler c = Interlocked.CompareExchange<CultureChangedHandler>(ref _cultureChanged, newCultureChanged, oldCultureChanged);
          if (c == oldCultureChanged) return;
        }
      }
    }

    #endregion

    #region 
		private CultureInfo _ci = null;



    public ResourceManager(CultureInfo ci)
    {
      _ci = ci;

      if (ci == null)
        _ci = Thread.CurrentThread.CurrentUICulture;
    }
  
    #endregion

    #region Culture

    public CultureInfo Culture
    {
      get
      {
        return _ci;
      }
    }

    #endregion

    public string GetString(string resourceName)
    {
      return this.GetString(resourceName, new object[]{});
    }

    /// <summary>
    /// A missing resource returns null normally, but with a debugger attached a marker; for example
    /// GetString("X", 5) gives "[RES:X,5]". Neutral cultures such as "it" format with the invariant
    /// culture, others with themselves.
    /// </summary>
    public string GetString(string resourceName, params object[] args)
    {
      if (args == null)
        args = new object[] { };

      string s = Resources.ResourceManager.GetString(resourceName, _ci);
      if (s != null)
      {
        if (_ci.IsNeutralCulture)
          return string.Format(CultureInfo.InvariantCulture, s, args);
        else
          return string.Format(_ci, s, args);
      }
      else
        if (Debugger.IsAttached)
        {
          string parms = "[RES:" + resourceName;

          if (_ci.IsNeutralCulture)
            foreach (object obj in args)
              parms += string.Format(CultureInfo.InvariantCulture, ",{0}", obj);
          else
            foreach (object obj in args)
              parms += string.Format(_ci, ",{0}", obj);

          parms += "]";
          return parms;
        }
        else
          return null;
    }

  }
}
