/*
 * Defines the set of failure kinds a caller can report and turns each one into a Portuguese
 * message for display. GetStringFromLastError is the only method, and it reads no state. It
 * compares its argument against the enum members in turn and returns the text of the first match.
 * Any value without a branch of its own falls through to a generic unspecified-error message.
 * Because of that fallback, every input yields a non-null string.
 */
namespace AnvizT50SDKWrapper
{
    /// <summary>
    /// The class is static and holds no fields, so its lookup can be called from any thread without
    /// setup.
    /// </summary>
    public static class DLL_Errors
    {
        #region LastError
        /// <summary>
        /// No member has an explicit value, so the numbers follow declaration order.
        /// Error_Connecting_Device is 0 and Error_CommandAlreadyInExecution is 31. Inserting or
        /// reordering members shifts the numbers of every member after the change.
        /// </summary>
        public enum LastError
        {
            Error_Connecting_Device,
            Error_Disconnecting_Device,
            Error_Enabling_Device,
            Error_Restarting_Device,
            Error_ClearAdministrators_Device,
            Error_ClearLog_Device,
            Error_ClearAllData_Device,
            Error_SettingDeviceTime_Device,
            Error_CancelingOperation_Device,
            Error_ChangingState_Device,
            Error_StartingEnroll_Device,
            Error_SettingEnroll_Device,
            Error_SettingUserInfo_Device,
            Error_GettingDeviceInfo_Device,
            Error_GettingFirmwareInfo_Device,
            Error_BeepDevice_Device,
            Error_PlaySound_Device,
            Error_ClearLCD_Device,
            Error_WriteLCD_Device,
            Error_Method_Not_Suported,
            Error_GettingDeviceStatus_Device,
            Error_GettingGeneralLogData_Device,
            Error_DeletingEnrollData_Device,
            Error_GettingUserInfo_Device,
            Error_GettingEnrollDataStr_Device,
            /// <summary>
            /// This member has no dedicated branch in GetStringFromLastError. It reaches the final
            /// else and gets the generic text, the same result as any unlisted value.
            /// </summary>
            Error_UnspecifiedError,
            Error_GettingAllUserInfo,
            Error_GettingProductCode_Device,
            Error_SettingCardNumber,
            Error_UnlockingDoor,
            Error_ExecutionTimeExceeded,
            Error_CommandAlreadyInExecution,
        }

        /// <summary>
        /// The method walks an if/else chain that does not follow the enum's declaration order. For
        /// example, Error_ExecutionTimeExceeded is tested before Error_GettingAllUserInfo. Every
        /// test is an equality check against a distinct member, so the order does not change the
        /// outcome. An integer cast to LastError outside the 0–31 range also ends at the generic
        /// message rather than throwing.
        /// </summary>
        public static string GetStringFromLastError(LastError _lastError)
        {
            // A new enum member needs its own branch here. Without one, it silently gets the
            // generic unspecified-error message.
            if (_lastError == LastError.Error_Connecting_Device)
                return "Erro ao tentar estabelecer ligação com o equipamento!";
            else if (_lastError == LastError.Error_Disconnecting_Device)
                return "Erro ao tentar quebrar ligação com o equipamento!";
            else if (_lastError == LastError.Error_Enabling_Device)
                return "Erro ao tentar activar equipamento!";
            else if (_lastError == LastError.Error_Restarting_Device)
                return "Erro ao tentar reiniciar equipamento!";
            else if (_lastError == LastError.Error_ClearAdministrators_Device)
                return "Erro ao tentar apagar administradores!";
            else if (_lastError == LastError.Error_ClearLog_Device)
                return "Erro ao tentar apagar registos!";
            else if (_lastError == LastError.Error_ClearAllData_Device)
                return "Erro ao tentar apagar toda a informação do dispositivo!";
            else if (_lastError == LastError.Error_SettingDeviceTime_Device)
                return "Erro ao tentar alterar a hora no equipamento!";
            else if (_lastError == LastError.Error_CancelingOperation_Device)
                return "Erro ao tentar cancelar a operação!";
            else if (_lastError == LastError.Error_ChangingState_Device)
                return "Erro ao tentar mudar o estado do equipamento!";
            else if (_lastError == LastError.Error_StartingEnroll_Device)
                return "Erro ao iniciar o registo da impressão digital!";
            else if (_lastError == LastError.Error_SettingEnroll_Device)
                return "Erro ao registar a impressão digital no equipamento!";
            else if (_lastError == LastError.Error_SettingUserInfo_Device)
                return "Erro ao registar utilizador no equipamento!";
            else if (_lastError == LastError.Error_GettingDeviceInfo_Device)
                return "Erro ao obter informação do equipamento!";
            else if (_lastError == LastError.Error_GettingFirmwareInfo_Device)
                return "Erro ao obter a versão do firmware do equipamento!";
            else if (_lastError == LastError.Error_BeepDevice_Device)
                return "Erro ao tentar emitir sinal sonoro!";
            else if (_lastError == LastError.Error_PlaySound_Device)
                return "Erro ao reproduzir som!";
            else if (_lastError == LastError.Error_ClearLCD_Device)
                return "Erro ao tentar limpar LCD!";
            else if (_lastError == LastError.Error_WriteLCD_Device)
                return "Erro ao escrever para o LCD!";
            else if (_lastError == LastError.Error_Method_Not_Suported)
                return "Funcionalidade não suportada!";
            else if (_lastError == LastError.Error_GettingDeviceStatus_Device)
                return "Erro ao tentar obter o estado do equipamento!";
            else if (_lastError == LastError.Error_GettingGeneralLogData_Device)
                return "Erro ao tentar obter os logs do equipamento!";
            else if (_lastError == LastError.Error_DeletingEnrollData_Device)
                return "Erro ao tentar apagar as impressões digitais do utilizador!";
            else if (_lastError == LastError.Error_GettingUserInfo_Device)
                return "Erro ao tentar obter a informação do utilizador!";
            else if (_lastError == LastError.Error_GettingEnrollDataStr_Device)
                return "Erro ao tentar obter as impressões digitais do utilizador!";
            else if (_lastError == LastError.Error_ExecutionTimeExceeded)
                return "O tempo para executar o comando foi excedido!";
            else if (_lastError == LastError.Error_GettingAllUserInfo)
                return "Erro ao tentar obter informação de todos os utilizadores!";
            else if (_lastError == LastError.Error_GettingProductCode_Device)
                return "Erro ao obter o numero de série do equipamento!";
            else if (_lastError == LastError.Error_SettingCardNumber)
                return "Erro ao guardar o numero de cartão no equipamento!";
            else if (_lastError == LastError.Error_UnlockingDoor)
                return "Erro ao abrir a porta!";
            else if (_lastError == LastError.Error_CommandAlreadyInExecution)
                return "Já existe um comando em execução!";
            else
                return "Ocorreu um erro não especificado";
        }
        #endregion
    }
}
