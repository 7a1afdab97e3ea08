using System;
using System.Security.Cryptography;
using System.Text;

namespace PSRegistros
{
    public class clsRegistros
    {
        /// <summary>
        /// 32 ASCII bytes, so AES uses a 256-bit key.
        /// </summary>
        private static readonly byte[] bLlave = Encoding.ASCII.GetBytes("PS_PermisosNET-Llave-Registros32");
        /// <summary>
        /// 16 bytes, one AES block, as the IV must be.
        /// </summary>
        private static readonly byte[] bVector = Encoding.ASCII.GetBytes("PS_Vector_Inicio");

        /// <summary>
        /// Encripta la cadena proporcionada (el mismo texto da siempre el mismo resultado)
        /// </summary>
        /// <param name="sCadena">Contiene la cadena por encriptar</param>
        /// <returns>Regresa la cadena encriptada en Base64</returns>
        public string Encriptar(string sCadena)
        {
            // The defaults are CBC with PKCS7 padding, so the output is a whole number of 16-byte
            // blocks.
            using (Aes aesCifrado = Aes.Create())
            using (ICryptoTransform ctEncriptador = aesCifrado.CreateEncryptor(bLlave, bVector))
            {
                byte[] bDatos = Encoding.UTF8.GetBytes(sCadena);
                // An empty string still gives one padded block: 16 bytes, 24 Base64 characters.
                return Convert.ToBase64String(ctEncriptador.TransformFinalBlock(bDatos, 0, bDatos.Length));
            }
        }

        /// <summary>
        /// Desencripta una cadena obtenida con Encriptar
        /// </summary>
        /// <param name="sCadena">Contiene la cadena encriptada en Base64</param>
        /// <returns>Regresa la cadena original</returns>
        public string Desencriptar(string sCadena)
        {
            using (Aes aesCifrado = Aes.Create())
            using (ICryptoTransform ctDesencriptador = aesCifrado.CreateDecryptor(bLlave, bVector))
            {
                // Text that is not valid Base64 throws a FormatException here.
                byte[] bDatos = Convert.FromBase64String(sCadena);
                // A block count or padding that does not match throws a CryptographicException
                // instead of returning text.
                return Encoding.UTF8.GetString(ctDesencriptador.TransformFinalBlock(bDatos, 0, bDatos.Length));
            }
        }
    }
}
