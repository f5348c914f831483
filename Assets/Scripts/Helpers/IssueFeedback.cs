/*
 * Stores issue feedback records as encrypted XML bytes. Save serializes the container with
 * XmlSerializer and encrypts the bytes with a fixed password. Load decrypts with the same password
 * and then deserializes, with DTD processing prohibited. Each feedback holds its id, installation
 * id and message as XML attributes, plus a list of actions, each an integer action code with a
 * data string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityFramework.Utilities;

namespace Assets.Scripts.Helpers
{
    [Serializable]
    public class IssueFeedbacksContainer
    {
        /// <summary>
        /// Load and Save use this same constant, so data saved with one password cannot be loaded
        /// after it changes.
        /// </summary>
        private const string Passsword = "ISSUE_FEEDBACK_PASSWORD_PLACEHOLDER";

        public List<IssueFeedback> Feedbacks;

        //-------------------------------------------------------------
        public IssueFeedbacksContainer()
        {
            // XmlSerializer needs this parameterless constructor, and creating the list here means
            // a new container never has a null list.
            Feedbacks = new List<IssueFeedback>();
        }
        //-------------------------------------------------------------
		public static IssueFeedbacksContainer Load(byte [] bytes)
		{
            var saveData = Encryption.Decrypt(bytes, Passsword);
            var stream = new MemoryStream(saveData);
			var serializer = new XmlSerializer(typeof(IssueFeedbacksContainer));
            // Prohibiting DTDs and clearing the resolver stops the decrypted XML from declaring
            // entities or loading external resources.
            var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
			// Load catches nothing, so decryption or deserialization errors propagate to the
			// caller.
			return (IssueFeedbacksContainer) serializer.Deserialize(reader);
		}

        //-------------------------------------------------------------
        public static byte [] Save(IssueFeedbacksContainer container)
        {
            var serializer = new XmlSerializer(typeof(IssueFeedbacksContainer));
            var stream = new MemoryStream();
            serializer.Serialize(stream, container);
            // ToArray copies the whole stream no matter where its position is, so the stream needs
            // no rewind after Serialize.
            var bytes = stream.ToArray();
            return Encryption.Encrypt(bytes, Passsword);
        }
    }

    [Serializable]
    public class IssueFeedback
    {
        [XmlAttribute] 
        public string Id;

        [XmlAttribute] 
        public string InstallationId;

        [XmlAttribute]
        public string Message;

        public List<IssueFeedbackAction> Actions;

        //---------------------------------------------
        public IssueFeedback()
        {
            Actions = new List<IssueFeedbackAction>();
        }

        //---------------------------------------------
        public override string ToString()
        {
            // ToString returns the installation id, so a list of feedbacks shows each entry by
            // installation.
            return InstallationId;
        }
    }

    //---------------------------------------------
    public class IssueFeedbackAction
    {
        [XmlAttribute]
        public int Action;

        [XmlAttribute]
        public string Data;

        //---------------------------------------------
        public override string ToString()
        {
            // The stored integer is cast to IssueFeedbackActionId; a value with no matching enum
            // member prints as the bare number.
            return ((IssueFeedbackActionId) Action).ToString();
        }
    }
}
