using System;
namespace Undelete.API
{
  /// <summary>
  /// Contains various strings constants and address vars.
  /// </summary>
  public class ProductDefines
  {
    /// <summary>
    /// This is the path to the Udelete Configuration in the registry
    /// </summary>
    public static String PDT_REG_PATH = "SOFTWARE\\Zalvodor Corporation\\Undelete";

    /// <summary>
    /// This is the key after Product Edition within the registry that pointes to the Undelete install directory.
    /// </summary>
    public static String REG_KEY_PROINSTALL = "ProInstallDir";

    /// <summary>
    /// this is the value within the registry where the Undelete Edition installed is found
    /// </summary>
    public static String REG_KEY_PDT_EDITION = "EditionNumber";

    /// <summary>
    /// This is the part of the registry where the last window tracking resides in the registry.
    /// </summary>
    public static String REG_KEY_WINDOW_RECT = "WindowRect";

    /// <summary>
    /// This is the width of the primary window, so we know what it looked like last time the program was launched.
    /// </summary>
    public static String WINDOW_WIDTH = "WindowWidth";

    /// <summary>
    /// This is the heigh of the primary window, so we know where it last time before the program to was closed down.
    /// </summary>
    public static String WINDOW_HEIGHT = "WindowHeight";

    /// <summary>
    /// This left value of the primary window, so we know where it last time before the program was closed down.
    /// </summary>
    public static String WINDOW_TOP = "WindowTop";

    /// <summary>
    /// This is the top value of the primary window, so we know where it last time before the program was closed down.
    /// </summary>
    public static String WINDOW_LEFT = "WindowLeft";

    /// <summary>
    /// This is the Undelete client product name
    /// </summary>
    public static String CLIENT_PRODUCT_NAME = "Undelete Desktop Client";

    /// <summary>
    /// This is the Undelete server product name.
    /// </summary>
    public static String SERVER_PRODUCT_NAME = "Undelete Server Edition";

    /// <summary>
    /// The full product name for Undelete Professional Edition
    /// </summary>
    public static String PRO_PRODUCT_NAME = "Undelete Professional Edition";

  }
}
