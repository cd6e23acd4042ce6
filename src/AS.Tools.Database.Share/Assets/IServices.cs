/*
 * Abstracts the single Convert operation, which takes a ConvertParams and returns a bool.
 */
namespace AS.Tools.Database.Share.Assets {
    using System;

    public interface IServices {
        bool Convert(ConvertParams config);
    }
}
