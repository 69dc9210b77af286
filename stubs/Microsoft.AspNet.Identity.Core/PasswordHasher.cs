// Stand-in for Microsoft.AspNet.Identity.Core: PBKDF2 password hashing and the IIdentity extensions.
using System;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Microsoft.AspNet.Identity
{
    /// <summary>
    /// The library's enum also has SuccessRehashNeeded.
    /// </summary>
    public enum PasswordVerificationResult { Failed, Success }

    public class PasswordHasher
    {
        public virtual string HashPassword(string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, 16, 1000))
            {
                var datos = new byte[49];
                Buffer.BlockCopy(pbkdf2.Salt, 0, datos, 1, 16);
                Buffer.BlockCopy(pbkdf2.GetBytes(32), 0, datos, 17, 32);
                return Convert.ToBase64String(datos);
            }
        }

        public virtual PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            if (hashedPassword == null || providedPassword == null) return PasswordVerificationResult.Failed;
            byte[] datos;
            try { datos = Convert.FromBase64String(hashedPassword); }
            catch (FormatException) { return PasswordVerificationResult.Failed; }
            if (datos.Length != 49 || datos[0] != 0) return PasswordVerificationResult.Failed;
            using (var pbkdf2 = new Rfc2898DeriveBytes(providedPassword, datos.Skip(1).Take(16).ToArray(), 1000))
                return pbkdf2.GetBytes(32).SequenceEqual(datos.Skip(17))
                    ? PasswordVerificationResult.Success : PasswordVerificationResult.Failed;
        }
    }

    public static class IdentityExtensions
    {
        /// <summary>
        /// A null identity gives null here, unlike the library, which throws ArgumentNullException.
        /// </summary>
        public static string GetUserId(this IIdentity identity)
        {
            var claim = (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier);
            return claim?.Value;
        }
    }
}
