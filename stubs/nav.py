# Stand-in for the NAV Online Számla server, which cannot be had here: python3 stubs/nav.py PORT LOGIN PASSWORD
import base64, hashlib, sys, uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

USER = [sys.argv[2], hashlib.sha512(sys.argv[3].encode()).hexdigest().upper()]
statuses = {}


def answer(operation, request):
    if operation == 'manageInvoice':
        transaction_id = uuid.uuid4().hex
        try:
            done = ET.fromstring(base64.b64decode(request.findtext('invoiceData'))).find('.//invoiceNumber') is not None
        except (ET.ParseError, ValueError):
            done = False
        statuses[transaction_id] = '<invoiceStatus>DONE</invoiceStatus>' if done else \
            '<invoiceStatus>ABORTED</invoiceStatus><message>Not well-formed XML or no invoiceNumber</message>'
        return '<transactionId>%s</transactionId>' % transaction_id
    if operation == 'queryTransactionStatus':
        return statuses[request.findtext('transactionId')]
    n = request.findtext('taxNumber')
    valid = len(n) == 8 and n.isdigit() and (10 - sum(int(c) * w for c, w in zip(n, (9, 7, 3, 1, 9, 7, 3))) % 10) % 10 == int(n[7])
    return '<taxpayerValidity>%s</taxpayerValidity>' % str(valid).lower()


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        operation = self.path.strip('/')
        request = ET.fromstring(self.rfile.read(int(self.headers['Content-Length'])))
        if [request.findtext('user/login'), request.findtext('user/passwordHash')] == USER:
            self.send_response(200)
            body = '<{0}Response>{1}</{0}Response>'.format(operation, answer(operation, request))
        else:
            self.send_response(401)
            body = ('<GeneralErrorResponse><result><errorCode>INVALID_SECURITY_USER</errorCode>'
                    '<message>Helytelen authentikációs adatok</message></result></GeneralErrorResponse>')
        self.end_headers()
        self.wfile.write(body.encode())


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
