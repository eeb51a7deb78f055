namespace FSLib.Network.Http {
    /// <summary>
    ///     HTTP请求谓词
    /// </summary>
    public enum HttpVerb {
        GET,
        POST,
        HEAD
    }
}
