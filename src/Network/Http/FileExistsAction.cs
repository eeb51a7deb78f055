/*
 * Chooses how saving a download treats a file already at the target path.
 */
namespace FSLib.Network.Http {
    /// <summary>
    ///     保存文件时目标文件已存在的处理方式
    /// </summary>
    public enum FileExistsAction {
        Overwrite,
        Append,
        Skip
    }
}
