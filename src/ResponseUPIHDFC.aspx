<%@ Page Language="C#" Inherits="PaymentGateway_ResponseUPIHDFC" %>
