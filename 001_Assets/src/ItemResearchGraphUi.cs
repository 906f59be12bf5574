/*
 * Draws a cost-over-time graph for one research item out of line segments. The points come from
 * recorded data points, plus a current point and a projected final point. Setting ItemData,
 * OnEnable and every Update call DrawGraph, which rewrites the labels, resizes the LineUi pool to
 * one segment per pair of adjacent points, and positions each segment. Time is scaled against the
 * total research time and cost against the expected final cost, both relative to the graph rect.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using UnityEngine;
using UnityEngine.UI;

public class ItemResearchGraphUi : MonoBehaviour
{
    [Tooltip( "Color of line component showing completed research" )]
    public Color m_ToDateLineColor = Color.green;
    [Tooltip( "Color of line component showing projected research costs" )]
    public Color m_ProjectedLineColor = Color.red;
    public float m_CompletedLineWidth = 6.0f;
    public float m_ProjectedLineWidth = 3.0f;
    [Tooltip( "Displays total completion cost or final progress (100%)" )]
    public Text m_CompletionCostField;
    [Tooltip( "Displays y axis label" )]
    public Text m_YAxisLabel;
    [Tooltip( "Displays x axis label" )]
    public Text m_XAxisLabel;
    [Tooltip( "Displays maximum or total time." )]
    public Text m_MaxOrTotalTimeToCompletion;
    [Tooltip( "Reference frame for the drawn conent of the graph" )]
    public RectTransform m_GraphContent;
    [Tooltip( "LineUi template." )]
    public RectTransform m_LineTemplate;

    /// <summary>
    /// The setter compares by reference, and a new item is redrawn at once instead of waiting for
    /// the next Update.
    /// </summary>
    protected ItemManager.ItemData m_ItemData;
    protected List<LineUi> m_Lines = new List<LineUi>();

    public ItemManager.ItemData ItemData
    {
        get
        {
            return m_ItemData;
        }

        set 
        {
            if( m_ItemData != value )
            {
                m_ItemData = value;
                DrawGraph();
            }
        }
    }

    float GetExpectedFinalCost()
    {
        return Manager.GetItemManager().GetExpectedFinalCost( m_ItemData );
    }

    float GetExpectedFinalTime()
    {
        float secondsToFinish = Manager.GetItemManager().GetRemainingResearchTimeSec( m_ItemData );
        // Returns the time spent so far plus the remaining time, or -1 when no finish is
        // projected. Callers treat a negative value as "draw no projected segment".
        return secondsToFinish >= 0 ? ItemData.ResearchTimeToDate + secondsToFinish : -1;
    }

    void DestroyLines()
    {
        foreach( LineUi line in m_Lines )
        {
            Manager.Destroy( line.gameObject );
        }
        m_Lines.Clear();
    }

    /// <summary>
    /// Grows or shrinks the pool to exactly requiredSegments, keeping existing lines. Negative
    /// counts are treated as 0, so an empty point list removes every line. With 4 lines and 2
    /// required, the last 2 are destroyed.
    /// </summary>
    void InitializeLineSegements( int requiredSegments )
    {
        int linesToAdd = Math.Max( 0, requiredSegments ) - m_Lines.Count;

        if( linesToAdd > 0 )
        {
            for( int segIdx = 0; segIdx < linesToAdd; segIdx++ )
            {
                // Uses the template when one is assigned, otherwise LineUi's default line.
                LineUi line = m_LineTemplate != null ? LineUi.AddLine( m_GraphContent, m_LineTemplate ) : LineUi.AddLine( m_GraphContent );
                m_Lines.Add( line );
            }
        }
        else if( linesToAdd < 0 )
        {
            for( int segIdx = 0; segIdx < -linesToAdd; segIdx++ )
            {
                // Removes from the end so that the lines for earlier segments keep their indices.
                LineUi line = m_Lines.Last();
                Manager.Destroy( line.gameObject );
                m_Lines.Remove( line );
            }
        }
    }

    void Update()
    {
        DrawGraph();
    }

    string SecondsToTimeString( int timeSeconds )
    {
        System.TimeSpan researchTime = new System.TimeSpan( 0, 0, 0, timeSeconds );
        // Minutes are not rolled into hours, and the minutes are padded to width three, so 125
        // seconds gives " 02:05".
        return string.Format( "{0,3:D2}:{1,2:D2}", (int)researchTime.TotalMinutes, researchTime.Seconds );
    }

    void DrawGraphLabels()
    {
        m_YAxisLabel.text = TextManager.GetLoc( "LABEL_COST" ).ToUpper();
        m_XAxisLabel.text = TextManager.GetLoc( "LABEL_MAX_TIME" ).ToUpper();

        // Before research starts, only the cost label is cleared; the time label keeps whatever
        // text it last had.
        if( ItemData == null || !ItemData.ResearchStarted )
        {
            m_CompletionCostField.text = string.Empty;
        }
        else
        {
            m_MaxOrTotalTimeToCompletion.text = SecondsToTimeString( (int)GetXScale() );

            m_CompletionCostField.text = GetExpectedFinalCost().ToString( "C0", TextManager.Get().CurrentCultureInfo ).ToNbs();
        }
    }

    void DrawGraphData()
    {
        // Before research starts, the graph has no segments; after that, it has one segment fewer
        // than it has points.
        if( ItemData == null || !ItemData.ResearchStarted )
        {
            DestroyLines();
        }
        else
        {
            List<Vector2> pointList = GeneratePointList();
            InitializeLineSegements( pointList.Count - 1 );
            DrawLineSegements( pointList );
        }
    }

    private List<Vector2> GeneratePointList()
    {
        // Recorded points map time to x and cost to y.
        List<Vector2> pointList = ItemData.ResearchDataPoints.Select(t => new Vector2( t.Time, t.ResearchCost )).ToList();

        // The current point is added only once some progress exists, so an item at 0% gets no
        // current point.
        if( ItemData.ResearchProgressPct > 0 )
        {
            // Add last point as calculation from current research cost
            pointList.Add( new Vector2( ItemData.ResearchTimeToDate, ItemData.ResearchCostToDate ) );
        }
        // The projected point is left out for completed items and when no finish is projected, and
        // in both cases every segment uses the completed style.
        if( !ItemData.ResearchComplete && GetExpectedFinalTime() >= 0 )
        {
            pointList.Add( new Vector2( GetExpectedFinalTime(), GetExpectedFinalCost() ) );
        }
        return pointList;
    }

    void DrawLineSegements( IList<Vector2> pointList )
    {
        for( int segIdx = 0; segIdx < pointList.Count - 1; segIdx++ )
        {
            LineUi line = m_Lines[segIdx];
            Vector2 origin = pointList[segIdx];
            Vector2 end = pointList[segIdx + 1];

            line.Origin = ToLineRendererPos( origin );
            line.End = ToLineRendererPos( end );

            // Only the last segment gets the projected style, and only under the same conditions
            // that made GeneratePointList add the projected point.
            if( !ItemData.ResearchComplete && segIdx == pointList.Count - 2 && GetExpectedFinalTime() >= 0 )
            {
                line.Width = m_ProjectedLineWidth;
                line.Image.color = m_ProjectedLineColor;
            }
            else
            {
                line.Width = m_CompletedLineWidth;
                line.Image.color = m_ToDateLineColor;
            }
        }
    }

    protected float GetXScale()
    {
        // The x axis spans the whole research time, so a point at half that time lands at
        // mid-width.
        return ItemData.GetTotalResearchTime();
    }

    Vector2 ToLineRendererPos( Vector2 vector2 )
    {
        // Example: with a total time of 200, an expected cost of 1000 and a 400 by 100 rect, the
        // point (50, 250) maps to (100, 25). A zero time or cost would make these float divisions
        // give infinite or NaN positions.
        float xPos = vector2.x / GetXScale() * m_GraphContent.rect.width;
        float yPos = vector2.y / GetExpectedFinalCost() * m_GraphContent.rect.height;
        return new Vector2( xPos, yPos );
    }

    void OnEnable()
    {
        DrawGraph();
    }

    void DrawGraph()
    {
        // Labels are drawn before the data, and both steps check ItemData for null before reading
        // from it.
        DrawGraphLabels();
        DrawGraphData();
    }
}
