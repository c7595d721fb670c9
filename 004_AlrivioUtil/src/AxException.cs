using System;

namespace Alrivio.Util {

/// <summary> Exception raised by Axis code (aliased by the forms) </summary>
public class AxException : Exception {
	public AxException(string message) : base(message) {}
}

/// <summary> Parameter description (aliased by the forms) </summary>
public class AxParamDesc {
}

}
