/// <summary>
/// Empty public class with no members, fields or methods.
/// </summary>
public class CloudBuildFunctions {

}
