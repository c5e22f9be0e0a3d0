// Stand-in for MsBox.Avalonia (MessageBox.Avalonia), which is not served here: the enums the UI uses.
namespace MsBox.Avalonia.Enums;

public enum ButtonEnum { Ok, YesNo }

public enum ButtonResult { None, Ok, Yes, No }

public enum Icon { None, Info, Error, Question }
