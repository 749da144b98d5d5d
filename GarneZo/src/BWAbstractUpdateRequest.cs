/*
 * Declares the operations an update request must offer, from checking a product and receiving an
 * installer file in chunks to reporting state; MarshalByRefObject lets other application domains
 * call it by reference.
 */
namespace GarneZo {
    public abstract class BWAbstractUpdateRequest : System.MarshalByRefObject {
        
        public abstract string CheckProduct(string updateProjectXmlText);
        public abstract bool CleanUpRegistry();
        public abstract bool WriteMsiFile(string updateProjectXmlText, byte[] bytes, int chunkNo);
        public abstract bool CheckMsiFile(string updateProjectXmlText);
        public abstract bool InstallMsiFile(string updateProjectXmlText);
        public abstract string GetUpdateState();
        public abstract string GetUpdateProgressState();
        public abstract bool LifeCheck(byte[] bytes);
        public abstract string LoadRegistry();
        public abstract bool ClearMemory();

    }
}
