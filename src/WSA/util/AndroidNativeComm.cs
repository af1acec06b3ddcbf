using System;

namespace WSA.util
{
	public class AndroidNativeComm 
	{
		//Function to get methodInfo of AndroidJavaClass on .net whenever we needed during android calls using reflections
		public static System.Reflection.MethodInfo getCallStaticMethod(Type anType)
		{
			// Matches only the public CallStatic(string, object[]) overload; yields null if the
			// type lacks it.
			return anType.GetMethod("CallStatic", new Type[] {typeof(string), typeof(object[])});
		}
	}
}
