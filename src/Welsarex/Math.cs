/*
 * Squared-distance helpers in the XY plane, ignoring z, so no square root is needed;
 * GetIsInDistance2 takes a squared radius and excludes the boundary.
 */
using System;
using UnityEngine;

namespace Welsarex
{
	public static class Math
	{
		public static bool GetIsInDistance2(float x, float y, float cx ,float cy , float distance2)
		{
			float   xDist = cx- x; 
			float   yDist = cy- y;
			return  (xDist*xDist + yDist*yDist)  <  distance2;
		}
		
		public static float GetXYDistance2Between(Vector3 p1 , Vector3 p2)
		{
			float   xDist = p2.x- p1.x; 
			float   yDist = p2.y- p1.y;
			return  (xDist*xDist + yDist*yDist) ;
		}
	}
}
