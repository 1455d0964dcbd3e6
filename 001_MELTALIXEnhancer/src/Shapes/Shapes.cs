/*
 * Holds data for drawing rule overlays and detected objects, all nested inside Shapes.
 * TransparentRule drives a short highlight: alarm-style calls on its subclasses go through
 * StartTimer. StartTimer sets Triggered and raises RepaintEvent, and a one-shot 1500 ms
 * System.Timers.Timer later clears the flag and raises it again. FieldDetection adds a second
 * timer of the same length that clears its object polygons once detections stop. Counting keeps
 * running in/out totals that also cause a repaint. The other classes only hold properties for
 * boxes, people, vehicles, faces and cell motion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;

namespace MELTALIX.Enhancer.Shapes
{
  /// <summary>
  /// Has no members of its own; it only groups the nested types.
  /// </summary>
  public class Shapes
  {
    /// <summary>
    /// The setter keeps the caller's list itself, not a copy, as do the other list setters in this
    /// file.
    /// </summary>
    public class Polygon
    {
      public List<PointF> Points
      {
        get
        {
          return m_points;
        }
        set
        {
          m_points = value;
        }
      }
      private List<PointF> m_points = new List<PointF>();
    }

    /// <summary>
    /// Keeps a Triggered flag that stays true for 1500 ms after the last trigger call and raises
    /// RepaintEvent when the flag turns on and when the timer turns it off.
    /// </summary>
    public class TransparentRule
    {
      /// <summary>
      /// Raised with the rule as sender and EventArgs.Empty.
      /// </summary>
      public event EventHandler RepaintEvent;
      public TransparentRule()
      {
        // A one-shot 1.5 s timer, off until StartTimer runs; with AutoReset false, Elapsed fires
        // once per start.
        m_timer = new Timer(1500);
        m_timer.Enabled = false;
        m_timer.AutoReset = false;
        m_timer.Elapsed += new ElapsedEventHandler(OnTimeout);
      }

      /// <summary>
      /// Stops, unhooks and disposes the timer when the rule is finalized.
      /// </summary>
      ~TransparentRule()
      {
        m_timer.Stop();
        m_timer.Enabled = false;
        m_timer.Elapsed -= new ElapsedEventHandler(OnTimeout);
        m_timer.Dispose();
      }

      public bool Triggered
      {
        get
        {
          return m_triggered;
        }
        set
        {
          // The flag is stored before StartTimer runs, so StartTimer finds it already set: the
          // timer restarts but no repaint is raised. Setting false changes only the flag and
          // leaves a running timer to fire later.
          m_triggered = value;
          if (m_triggered)
          {
            StartTimer();
          }
        }
      }

      public string Name
      {
        get
        {
          return m_ruleName;
        }
        set
        {
          m_ruleName = value;
        }
      }

      /// <summary>
      /// Raises RepaintEvent only when the flag goes from false to true, then restarts the
      /// countdown. Stop before Start resets it, so calls at 0 ms and 1000 ms keep the rule
      /// triggered until about 2500 ms.
      /// </summary>
      public void StartTimer()
      {
        if (!m_triggered)
        {
          m_triggered = true;
          HandleRepaintEvent(EventArgs.Empty);
        }
        m_timer.Enabled = true;
        m_timer.Stop();
        m_timer.Start();
      }

      /// <summary>
      /// System.Timers.Timer raises Elapsed on a thread-pool thread, so RepaintEvent handlers may
      /// run off the UI thread.
      /// </summary>
      private void OnTimeout(Object source, ElapsedEventArgs e)
      {
        m_triggered = false;
        HandleRepaintEvent(EventArgs.Empty);
      }

      private bool m_triggered;
      private string m_ruleName = "";
      private Timer m_timer;

      /// <summary>
      /// The delegate is copied to a local so a handler leaving between the null check and the call
      /// does not cause a null call.
      /// </summary>
      public virtual void HandleRepaintEvent(EventArgs e)
      {
        EventHandler handler = RepaintEvent;
        if (handler != null)
        {
          handler(this, e);
        }
      }

    }

    /// <summary>
    /// Crossing and behaviour alarms both just start the base highlight; Points and DirectionText
    /// only hold data.
    /// </summary>
    public class LineDetection : TransparentRule
    {
      public List<PointF> Points
      {
        get
        {
          return m_points;
        }
        set
        {
          m_points = value;
        }
      }
      public string DirectionText
      {
        get
        {
          return m_directionText;
        }
        set
        {
          m_directionText = value;
        }
      }

      public void Crossed()
      {
        StartTimer();
      }

      public void BehaviorAlarm()
      {
        StartTimer();
      }

      private List<PointF> m_points = new List<PointF>();
      private string m_directionText = "";
    }

    public class FieldDetection : TransparentRule
    {
      /// <summary>
      /// This object timer is separate from the rule's Triggered timer, so the polygons and the
      /// highlight expire on their own schedules.
      /// </summary>
      public FieldDetection() 
      {
        /* Object Timer */
        m_objectTimer = new Timer(1500);
        m_objectTimer.Enabled = false;
        m_objectTimer.AutoReset = false;
        m_objectTimer.Elapsed += new ElapsedEventHandler(OnObjectTimeout);
      }

      ~FieldDetection()
      {
        m_objectTimer.Stop();
        m_objectTimer.Enabled = false;
        m_objectTimer.Elapsed -= new ElapsedEventHandler(OnObjectTimeout);
        m_objectTimer.Dispose();
      }
      public List<PointF> Points
      {
        get
        {
          return m_points;
        }
        set
        {
          m_points = value;
        }
      }
      public List<Polygon> ObjectPoints
      {
        get
        {
          return m_objectPoints;
        }
        set
        {
          m_objectPoints = value;
        }
      }
      public int LineType
      {
        get
        {
          return m_lineType;
        }
        set
        {
          m_lineType = value;
        }
      }

      /// <summary>
      /// Clears the same list instance ObjectDetected stored, which is the caller's list, then asks
      /// for a repaint.
      /// </summary>
      private void OnObjectTimeout(Object source, ElapsedEventArgs e)
      {
        m_objectPoints.Clear();
        HandleRepaintEvent(EventArgs.Empty);
      }

      /// <summary>
      /// Inside, loitering, crowd and behaviour alarms all share the same base highlight.
      /// </summary>
      public void ObjectIsInside()
      {
        StartTimer();
      }

      public void ObjectIsLoitering()
      {
        StartTimer();
      }

      public void CrowdAlarm()
      {
        StartTimer();
      }

      public void BehaviorAlarm()
      {
        StartTimer();
      }

      /// <summary>
      /// Keeps the given list by reference, repaints, then restarts the 1500 ms object timer. The
      /// polygons are cleared 1.5 s after the last detection unless replaced first.
      /// </summary>
      public void ObjectDetected(List<Polygon> objectList)
      {
        m_objectPoints = objectList;
        HandleRepaintEvent(EventArgs.Empty);
        m_objectTimer.Stop();
        m_objectTimer.Enabled = true;
        m_objectTimer.Start();
      }

      private Timer m_objectTimer;
      private int m_lineType;
      private List<PointF> m_points = new List<PointF>();
      private List<Polygon> m_objectPoints = new List<Polygon>();
    }

    public class Counting : TransparentRule
    {
      public List<PointF> Points
      {
        get
        {
          return m_points;
        }
        set
        {
          m_points = value;
        }
      }
      public int TotalIn
      {
        set
        {
          m_totalIn = value;
        }
        get
        {
          return m_totalIn;
        }
      }
      public int TotalOut
      {
        set
        {
          m_totalOut = value;
        }
        get
        {
          return m_totalOut;
        }
      }

      public void BehaviorAlarm()
      {
        StartTimer();
      }

      /// <summary>
      /// When the rule is not yet triggered, StartTimer raises one repaint before the totals
      /// change, and the call here raises a second with the new totals. TotalIn 3 plus
      /// Accumulative(2, 1) gives 5 in, and TotalOut grows by 1.
      /// </summary>
      public void Accumulative(int countIn, int countOut)
      {
        StartTimer();
        m_totalIn += countIn;
        m_totalOut += countOut;
        HandleRepaintEvent(EventArgs.Empty);
      }
      private int m_totalIn;
      private int m_totalOut;
      private List<PointF> m_points = new List<PointF>();
    }

    /// <summary>
    /// Adds nothing to Counting.
    /// </summary>
    public class FlowPathCounting : Counting
    {

    }

    /// <summary>
    /// Running totals with no timer or repaint event.
    /// </summary>
    public class Summary
    {
      public int TotalIn
      {
        set
        {
          m_totalIn = value;
        }
        get
        {
          return m_totalIn;
        }
      }

      public int TotalOut
      {
        set
        {
          m_totalOut = value;
        }
        get
        {
          return m_totalOut;
        }
      }

      /// <summary>
      /// Adds the counts to the totals; negative counts lower them.
      /// </summary>
      public void Accumulative(int countIn, int countOut)
      {
        m_totalIn += countIn;
        m_totalOut += countOut;
      }

      private int m_totalIn;
      private int m_totalOut;
    }

    /// <summary>
    /// Stores four separate edges rather than position and size; nothing here keeps Left at or
    /// below Right, or Top at or below Bottom.
    /// </summary>
    public class BoundingBox
    {
      public int ID
      {
        set
        {
          m_id = value;
        }
        get
        {
          return m_id;
        }
      }
      public float Left
      {
        set
        {
          m_left = value;
        }
        get
        {
          return m_left;
        }
      }
      public float Top
      {
        set
        {
          m_top = value;
        }
        get
        {
          return m_top;
        }
      }
      public float Right
      {
        set
        {
          m_right = value;
        }
        get
        {
          return m_right;
        }
      }
      public float Bottom
      {
        set
        {
          m_bottom = value;
        }
        get
        {
          return m_bottom;
        }
      }
      public bool Loitering
      {
        set
        {
          m_loitering = value;
        }
        get
        {
          return m_loitering;
        }
      }

      private int m_id;
      private float m_left;
      private float m_top;
      private float m_right;
      private float m_bottom;
      private bool m_loitering;
    }

    /// <summary>
    /// Unlike BoundingBox2DBuilder, the Durations and Points getters return the stored lists, not
    /// copies.
    /// </summary>
    public class BoundingBox3D
    {
      public int ID
      {
          set
          {
              m_id = value;
          }
          get
          {
              return m_id;
          }
      }
      public int Height
      {
        set
        {
          m_height = value;
        }
        get
        {
          return m_height;
        }
      }
      public List<int> Durations
      {
        set
        {
          m_durations = value;
        }
        get
        {
            return m_durations;
        }
      }
      public int Speed
      {
        set
        {
          m_speed = value;
        }
        get
        {
          return m_speed;
        }
      }
      public PointF Origin
      {
        set
        {
          m_origin = value;
        }
        get
        {
          return m_origin;
        }
      }
      public PointF Peak
      {
        set
        {
          m_peak = value;
        }
        get
        {
          return m_peak;
        }
      }
      public List<PointF> Points
      {
        get
        {
          return m_points;
        }
        set
        {
          m_points = value;
        }
      }
      public bool Loitering
      {
        set
        {
          m_loitering = value;
        }
        get
        {
          return m_loitering;
        }
      }
  
      private int m_id;
      private int m_height;
      private PointF m_origin;
      private PointF m_peak;
      private bool m_loitering;
      /// <summary>
      /// Speed starts at -1 rather than 0 until it is set.
      /// </summary>
      private int m_speed = -1;

      private List<int> m_durations = new List<int>();
      private List<PointF> m_points = new List<PointF>();
    }

    /// <summary>
    /// Adds only a flag to BoundingBox3D.
    /// </summary>
    public class Human : BoundingBox3D
    {
      public bool Is2DBlockStyle
      {
        set
        {
          m_bIs2DBlockStyle = value;
        }
        get
        {
          return m_bIs2DBlockStyle;
        }
      }

      private bool m_bIs2DBlockStyle;
    }

    /// <summary>
    /// Same four values as ObjectBoxBuilder's X, Y, Width and Height, but with no Rect conversion.
    /// </summary>
    public class ObjectBox
    {
      public float X
      {
        set
        {
          m_x = value;
        }
        get
        {
          return m_x;
        }
      }
      public float Y
      {
        set
        {
          m_y = value;
        }
        get
        {
          return m_y;
        }
      }
      public float Width
      {
        set
        {
          m_w = value;
        }
        get
        {
          return m_w;
        }
      }
      public float Height
      {
        set
        {
          m_h = value;
        }
        get
        {
          return m_h;
        }
      }

      private float m_x;
      private float m_y;
      private float m_w;
      private float m_h;
    }

    public class Face : ObjectBox
    {

    }

    /// <summary>
    /// Both lists are stored and returned by reference.
    /// </summary>
    public class Vehicle
    {
      public List<PointF> Points
      {
        get
        {
            return m_points;
        }
        set
        {
            m_points = value;
        }
      }
      public List<int> Durations
      {
        get
        {
            return m_durations;
        }
        set
        {
            m_durations = value;
        }
      }

      private List<PointF> m_points = new List<PointF>();
      private List<int> m_durations = new List<int>();
    }


    /// <summary>
    /// ActiveCells is kept exactly as given; nothing here reads it against Layout.
    /// </summary>
    public class CellMotion
    {
      public string ActiveCells
      {
        set
        {
          m_activeCells = value;
        }
        get
        {
          return m_activeCells;
        }
      }
      public Size Layout
      {
        set
        {
          m_layout = value;
        }
        get
        {
          return m_layout;
        }
      }

      private string m_activeCells = "";
      /// <summary>
      /// Layout defaults to 160 by 160 (System.Drawing.Size) until it is set.
      /// </summary>
      private Size m_layout = new Size(160,160);
            
    }
  }
}
