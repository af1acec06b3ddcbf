using System;
using System.Reflection;

// NComm, VCore and the engine stand-in are process-wide: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// A field the tests read or set past its access modifier: on the object's own type, or on `t`
// (a base class's, or a static's with a null object).
static class Refl {
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	public static T Field<T>(object o, string name, Type t = null) {
		return (T) (t ?? o.GetType()).GetField(name, Any).GetValue(o);
	}

	public static void SetField(object o, string name, object v, Type t = null) {
		(t ?? o.GetType()).GetField(name, Any).SetValue(o, v);
	}
}
