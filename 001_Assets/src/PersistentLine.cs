/*
 * Holds one line segment's start, end, colour, time, type and level, all set by the constructor;
 * only time and type are public.
 */
using UnityEngine;

class PersistentLine
{
   public float m_Time;

   Vector3 m_Start;
   Vector3 m_End;
   Color m_Col;

   public DebugTypeP m_Type;
   DebugLineType m_Level;
   
   public PersistentLine(float _time, Vector3 _start, Vector3 _end, Color _col, DebugTypeP _type, DebugLineType _lvl)
   {
      m_Time = _time;
      m_Start = _start;
      m_End = _end;
      m_Col = _col;
      m_Type = _type;
      m_Level = _lvl;
   }
   
   public void Draw()
   {

   }
}
